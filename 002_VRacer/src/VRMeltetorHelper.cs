/*
 * Singleton for the VR view rig: reports whether VR and an Oculus device are active, keeps the
 * view root's local pose, and moves the view in Reset. Reset lands the camera at a target with
 * tilt removed before the move and restored after. Also turns the right trigger or right-hand
 * roll, plus the left trigger as brake, into a bike input centred on 0.5.
 */
using System;
using UnityEngine;
using UnityEngine.XR;
using Meltetor.VR;

public class VRMeltetorHelper : JMonoSingleton<VRMeltetorHelper>
{
    public bool enableVRinEditor = true;

    public Transform viewRoot;
    public Camera view;

    public Vector2 accRange = new Vector2(95f, 55f);
    public float autoBrake = 0.05f;
    
    private Vector3 _rootPosition;
    private Quaternion _rootRotation;

    Transform _rightHand;
    Transform _rightHandAxis;

    
    public bool IsVREnabled
    {
        get
        {
            return VRInput.isVR;
        }
    }

    public bool IsOculus
    {
        // Case-sensitive substring test on the VR model name.
        get { return IsVREnabled && VRInput.vrModel.Contains("oculus"); }
    }

    private void OnDrawGizmos()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        // The root pose is recorded only when VR is enabled.
        if (IsVREnabled)
        {
            JLog("VR device: " + VRInput.vrModel);
            _rootPosition = viewRoot.localPosition;
            _rootRotation = viewRoot.localRotation;
        }

        if (view == null)
        {
            view = Globals.Camera;
        }
    }
    
    public void Reset(Transform resetPosition, bool includingRotation=false)
    {
        float angle = GetTilt();
        
        AdjustTilt(0);
        viewRoot.localPosition = _rootPosition;
        viewRoot.localRotation = _rootRotation;

        Transform originalParent = viewRoot.parent;

        // A temporary helper at the camera, optionally yawed to the level camera forward, lets the
        // camera rather than viewRoot be placed on resetPosition.
        Transform helper = new GameObject("helper").transform;
        helper.position = view.transform.position;
        if (includingRotation)
        {
            Vector3 _forward = view.transform.forward;
            _forward.y = 0f;
            helper.LookAt(view.transform.position + _forward * 10f);
        }

        viewRoot.parent = helper;
        
        helper.transform.position = resetPosition.position;
        if (includingRotation)
        {
            helper.transform.rotation = resetPosition.rotation;
        }

        viewRoot.parent = originalParent;
        
        Destroy(helper.gameObject);

        // Stores the moved pose as the new base for later resets.
        _rootPosition = viewRoot.localPosition;
        _rootRotation = viewRoot.localRotation;
        
        // ์ค์ ๋๊ฐ ๋ณต๊ตฌ
        AdjustTilt(angle);
    }

    float GetTilt()
    {
        float angle = view.transform.parent.rotation.eulerAngles.x;
        // Euler x is 0..360. Values above 180 become negative, so 350 reads as -10.
        if (angle > 180)
        {
            angle -= 360;
        }

        return angle;
    }

    void AdjustTilt(float value)
    {
        if (IsVREnabled == false)
            return;

        // Rotates about the camera position: first undoes the current tilt, then applies the
        // requested one.
        view.transform.parent.RotateAround(Globals.Camera.transform.position, -view.transform.parent.right, GetTilt()); // reset tilt
        view.transform.parent.RotateAround(Globals.Camera.transform.position, view.transform.parent.right, value); // apply tilt
    }
    
    public float GetAccelerationFromControllers(bool useTriggers)
    {
        float accValue = 0f;
        if (useTriggers)
        {
            accValue = VRInput.GetTrigger(VRInput.Button.RTouchClick).Value;
        }
        else
        {
            if (_rightHand == null)
            {
                _rightHand = new GameObject("_rightHand").transform;
                _rightHandAxis = new GameObject("_rightHandAxis").transform;
                _rightHandAxis.SetParent(_rightHand);
                _rightHandAxis.localRotation = Quaternion.Euler(-20, 0, 0);
            }

            _rightHandAxis.rotation = InputTracking.GetLocalRotation(XRNode.RightHand);
            // Roll z above accRange.x but below 270 pins to accRange.x, and roll above 270 pins to
            // accRange.y. With (95, 55), z = 75 maps to (55 - 75) / (55 - 95) = 0.5.
            accValue = _rightHandAxis.rotation.eulerAngles.z;
            if (accValue > accRange.x && accValue < 270)
            {
                accValue = accRange.x;
            }

            if (accValue > 270)
            {
                accValue = accRange.y;
            }

            accValue = Mathf.Clamp01((accRange.y - accValue) / (accRange.y - accRange.x));
        }

        float bikeValue = 0;

        var brakeValue = VRInput.GetTrigger(VRInput.Button.LTouchClick).Value;
        // Braking wins once the brake reaches the throttle or passes 0.1. Full brake yields 0 and
        // full throttle yields 1.
        if (brakeValue >= accValue || brakeValue > 0.1f)
        {
            bikeValue = 0.5f - brakeValue / 2;
        }
        else
        {
            bikeValue = 0.5f + accValue/2;
        }

        if (Mathf.Max(accValue, brakeValue) < Mathf.Epsilon)
        {
            // With neither input pressed, the main bike's gear autoBrake applies: 0.05 gives
            // 0.475.
            bikeValue = 0.5f - Globals.MainBike.Gears.gearSettings.autoBrake * 0.5f;
        }

        return bikeValue;
    }
}
