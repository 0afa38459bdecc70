/*
 * Chooses at start what drives the rider. The main player's bike uses full IK when a TimeManager
 * exists, a parent with BikeAccelerationPitch gets replay IK, and anything else uses the plain
 * Animator with both IK components destroyed. Clear later switches off the listed behaviours, the
 * Animator and itself.
 */
using UnityEngine;

public class BikerController : JMonoBehaviour
{

    public MonoBehaviour[] toDeactivateOnClear = null;
    public IKPoseBlender mainPlayerIk;
    public IKPoseCharacter replayIK;
    public Animator animator;
    public Transform neck;

    // Start is called before the first frame update
    [ContextMenu("StartIKFromEditor")]
    void Start()
    {
        neck.localScale = Vector3.one;
        if (Globals.MainBike != null && transform.IsChildOf(Globals.MainBike.transform) && JMonoSingleton<TimeManager>.Exists)
        {
            this.JLog($"ActivateMainPlayerBike");
            mainPlayerIk.enabled = true;
            replayIK.enabled = false;
            // The neck is reset to unit scale at the top of Start, so only the main player's rider
            // ends with its neck Y scale at zero.
            neck.localScale = new Vector3(1f, 0f, 1f);
        }
        else if (transform.parent.GetComponent<BikeAccelerationPitch>() != null)
        {
            replayIK.enabled = true;
            replayIK.Start();
            mainPlayerIk.enabled = false;
        }
        else
        {
            animator.enabled = true;
            Destroy(replayIK);
            Destroy(mainPlayerIk);
        }
    }

    public void Clear()
    {
        foreach (var item in toDeactivateOnClear)
        {
            if(item != null)
                item.enabled = false;
        }
        GetComponent<Animator>().enabled = false;
        this.enabled = false;
    }
}
