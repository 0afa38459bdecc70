/*
 * Lets the two VR controller triggers grab and drag gizmos, and disables itself when not running
 * in VR. While no trigger is held, each Update highlights the gizmo nearest to either pointer. The
 * first trigger press makes that hand the active pointer and starts dragging the highlighted
 * gizmo. Each frame the dragged gizmo then receives the hand position plus the grab offset.
 * Releasing either trigger ends the interaction, and the gizmo manager announces the release next
 * frame. If nothing was picked, the hand position goes to OnClickNoneSelected instead.
 */
using System;
using Meltetor.VR;
using UnityEngine;

public class GizmoManagerVRController : MonoBehaviour
{
    private bool leftHand;
    private BaseGizmo picked;
    private VRTrigger _leftTrigger;
    private VRTrigger _rightTrigger;
    private Transform _activePointer;
    private Vector3 _offset;

    public float handleRadius = 0.01f;
    public float handlePickDistance = 0.03f;

    public Action<Vector3> OnClickNoneSelected;

    private void Start()
    {
        if (!VRInput.isVR)
        {
            enabled = false;
            return;
        }
        
        // Writes to static handle fields, so these inspector values apply to every handle.
        Handle.radius3D = handleRadius;
        Handle.pick3Ddistance = handlePickDistance;

        _leftTrigger = VRInput.GetTrigger(VRInput.Button.LeftTrigger);
        _rightTrigger = VRInput.GetTrigger(VRInput.Button.RightTrigger);

        _leftTrigger.OnPress += PressLeft;
        _rightTrigger.OnPress += PressRight;
        _leftTrigger.OnRelease += Release;
        _rightTrigger.OnRelease += Release;
    }

    private void Update()
    {
        if (_activePointer != null)
        {
            if (picked != null)
            {
                picked.RefreshVR(_activePointer, _activePointer.position + _offset);
            }
        }
        else
        {
            // Highlighting is frozen while a hand is active, so the picked gizmo cannot change
            // mid-drag.
            picked = GizmoManager.Instance.HighLightGizmos(VRHandedInputSelector.Instance.LeftPointer.transform.position, VRHandedInputSelector.Instance.RightPointer.transform.position, out leftHand);
        }
    }

    private void PressLeft()
    {
        // A second trigger pressed while one hand is active is ignored.
        if (_activePointer == null)
        {
            _activePointer = VRHandedInputSelector.Instance.LeftHand;

            if (picked != null)
            {
                // The offset keeps the handle where it was relative to the hand, so it does not
                // jump to the controller on grab.
                _offset = picked.Handle.position - _activePointer.position;
                picked.Drag = true;
            }
        }
    }

    /// <summary>
    /// Mirrors PressLeft for the right hand.
    /// </summary>
    private void PressRight()
    {
        if (_activePointer == null)
        {
            _activePointer = VRHandedInputSelector.Instance.RightHand;
            if (picked != null)
            {
                _offset = picked.Handle.position - _activePointer.position;
                picked.Drag = true;
            }
        }
    }

    /// <summary>
    /// Both triggers are wired here, so releasing either one ends the current grab.
    /// </summary>
    private void Release()
    {
        if (_activePointer != null)
        {
            if (picked != null)
            {
                picked.Drag = false;

                GizmoManager.Instance.NotifyGizmoReleasedNextFrame();
            }
            else
            {
                OnClickNoneSelected?.Invoke(_activePointer.position);
            }

            _activePointer = null;
        }
    }
}
