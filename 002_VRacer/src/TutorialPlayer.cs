/*
 * Shows a localized tutorial hint while the head is close to one of the trigger transforms, and on
 * enable sets the animator's "tutorial" flag unless the calibration animation is in use.
 */
using Meltetor.UI;
using UnityEngine;
using UI = UnityEngine.UI;

public class TutorialPlayer : MonoBehaviour
{
    public Transform head;
    public Transform[] trigger;
    public string[] text;
    public UI.Text label;
    public bool animForCalibration;

    private void OnEnable()
    {
        GetComponent<Animator>().SetBool("tutorial", !animForCalibration);
    }

    private void Update()
    {
        if (animForCalibration)
        {
            label.text = "";
            return;
        }
        if ((bool)label)
        {
            label.text = "";

            for (var i = 0; i < trigger.Length; i++)
            {
                // Distance is measured in the trigger's local space, so its scale sets the radius:
                // with unit scale the hint shows within 1 unit. text[i] pairs with trigger[i], and
                // when several triggers match, the last one wins.
                var dist = trigger[i].InverseTransformPoint(head.position).sqrMagnitude;

                if (dist < 1)
                {
                    label.text = LocalizationManager.Instance.Get($"tutorial.{text[i]}");
                }
            }
        }
    }
}
