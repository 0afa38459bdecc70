/*
 * Restarts a PlayableAnimation each time this object is enabled and lets it finish through
 * Continue when disabled; before Start marks it ready, OnEnable only hides the animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITimelineStateController : JMonoBehaviour
{
    public PlayableAnimation anim;

    bool _ready;

    void Start()
    {
        if (!_ready)
        {
            _ready = true;
            OnEnable();
        }
    }

    private void OnEnable()
    {
        if (_ready)
        {
            // Release deactivates it, so the SetActive(true) that follows reruns its OnEnable and
            // frame delays.
            if (anim.gameObject.activeInHierarchy)
                anim.Release();
            anim.gameObject.SetActive(true);
        }
        else
            anim.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (_ready)
            anim.Continue();
    }
}
