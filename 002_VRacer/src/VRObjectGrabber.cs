/*
 * Turns grip-trigger presses into grabs of VRGrabbableBase objects, tracked per hand. A press
 * grabs only while the game state id is in gameState. It picks the first grabbable whose Near
 * accepts the point offsetFromHand in that hand's local space. Releasing the grip releases that
 * hand's object. Entering any state on the "ui" or "game" state machine releases both hands.
 * Triggers and hands are looked up only in VR, so outside VR no events are hooked.
 */
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

public class VRObjectGrabber : JMonoBehaviour, IStateListener
{
    public float releaseTime = 0.2f;
    public float dampening = .1f;
    public Vector3 offsetFromHand;
    public List<string> gameState;
    private VRTrigger _leftGrip;
    private VRTrigger _rightGrip;

    private Transform _leftHand;
    private Transform _rightHand;

    private VRGrabbableBase _leftGrabbed;
    private VRGrabbableBase _rightGrabbed;
    private StateMachine _gm;

    /// <summary>
    /// Reads _gm, which OnEnable sets, so grabs depend on the component having been enabled.
    /// </summary>
    protected bool CanGrab { get => gameState.Contains(_gm.CurrentStateId); }

    private void Awake()
    {
        if (VRInput.isVR)
        {
            _leftGrip = VRInput.GetTrigger(VRInput.Button.G_VR_GripLeft);
            _rightGrip = VRInput.GetTrigger(VRInput.Button.G_VR_GripRight);

            _leftHand = JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.LeftHand;
            _rightHand = JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.RightHand;
        }
    }

    private void OnEnable()
    {
        // Fetched before the VR check because CanGrab reads it.
        _gm = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");
        if (_leftGrip != null)
        {
            _leftGrip.OnPress += GrabLeft;
            _rightGrip.OnPress += GrabRight;

            _leftGrip.OnRelease += ReleaseLeft;
            _rightGrip.OnRelease += ReleaseRight;

            // Listens to both machines, so a state change on either one drops held objects.
            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").AddListener(this);
            _gm.AddListener(this);
        }
    }

    private void OnDisable()
    {
        if (_leftGrip != null)
        {
            _leftGrip.OnPress -= GrabLeft;
            _rightGrip.OnPress -= GrabRight;

            _leftGrip.OnRelease -= ReleaseLeft;
            _rightGrip.OnRelease -= ReleaseRight;

            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").RemoveListener(this);
            _gm.RemoveListener(this);
        }
    }

    VRGrabbableBase FindGrabbable(Transform hand)
    {
        var p = hand.TransformPoint(offsetFromHand);
        // Takes the first match found in the scene. Held objects refuse through their own Near, so
        // the second hand can't take them.
        foreach (var g in FindObjectsOfType<VRGrabbableBase>())
        {
            if (g.Near(p))
            {
                return g;
            }
        }

        return null;
    }

    private void GrabLeft()
    {
        if (!CanGrab) return;

        var g = FindGrabbable(_leftHand);
        // Unity's bool test treats a destroyed grabbable the same as null.
        if (!g) return;

        _leftGrabbed = g;
        g.Grab(_leftHand);
        
    }

    private void GrabRight()
    {
        if (!CanGrab) return;

        var g = FindGrabbable(_rightHand);
        if (!g) return;

        _rightGrabbed = g;
        g.Grab(_rightHand);
        
    }

    private void ReleaseLeft()
    {
        if (_leftGrabbed != null)
        {
            _leftGrabbed.Release();
            // Cleared after Release so a second grip release does nothing.
            _leftGrabbed = null;

            
        }
    }

    private void ReleaseRight()
    {
        if (_rightGrabbed != null)
        {
            _rightGrabbed.Release();
            _rightGrabbed = null;

            
        }
    }

    public void OnEnterState(SingleState state)
    {
        // Any state entry drops both hands, even when the new state still allows grabbing.
        ReleaseLeft();
        ReleaseRight();
    }
}
