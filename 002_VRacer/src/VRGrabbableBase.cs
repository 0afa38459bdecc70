/*
 * Base for anything a VR hand can hold. Grab stores the hand, turns off finger pointing on the
 * hand's VRPointer, plays a haptic pulse and raises OnGrab. Release turns pointing back on, raises
 * OnRelease and clears the hand. Disabling the object releases it. Subclasses decide reach through
 * Near.
 */
using System;
using Meltetor.VR;
using UnityEngine;

public abstract class VRGrabbableBase : JMonoBehaviour
{
    public Action OnGrab;
    public Action OnRelease;
    protected Transform _hand = null;

    public virtual void Grab(Transform hand)
    {
        _hand = hand;
        if (_hand != null)
        {
            var h = _hand.GetComponentInChildren<VRPointer>(true);
            JLog($"Grab {h}");
            if (h)
            {
                h.enableFingerPointing = false;
            }

            JMonoSingleton<Meltetor.VR.Haptics>.Instance.PlayOneShot(_hand.GetComponent<VRHand>().node == UnityEngine.XR.XRNode.LeftHand ? Meltetor.VR.Haptics.Event.TouchR : Meltetor.VR.Haptics.Event.TouchL, 1f, 0f);
        }
        
        // Raised even when hand is null; in that case no pointer or haptic work is done.
        OnGrab?.Invoke();
    }

    public virtual void Release()
    {
        if (_hand != null)
        {
            var h = _hand.GetComponentInChildren<VRPointer>(true);
            JLog($"Release {h}");
            if (h)
            {
                h.enableFingerPointing = true;
            }

            // Raised only when a hand was actually held, so releasing twice fires it once.
            OnRelease?.Invoke();
        }

        _hand = null;
    }

    public virtual void OnDisable()
    {
        Release();
    }

    public abstract bool Near(Vector3 position);
}
