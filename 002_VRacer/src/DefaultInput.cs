/*
 * Default VR control scheme; InputController takes it from the local settings' inputSettings.
 * Button choices are stored as enum fields and resolved into trigger objects by Init, which must
 * run before the trigger-based members are used; ResetMapping applies a preset and then calls Init
 * itself. The mode field selects the whole scheme. Mode 0 steers by chest lean, mode 1 blends
 * chest lean with two-hand handlebar steering, and mode 2 reads gamepad axes. GetInput returns
 * steering in -1..1 and throttle in 0..1, where 0.5 is neutral.
 */
using Meltetor.VR;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.XR;

[Serializable]
public class DefaultInput : IExternalHardwareInput
{
    public VRInput.Button accelerateButton = VRInput.Button.RIndexTrigger;
    public VRInput.Button brakeButton = VRInput.Button.RHandTrigger;
    public VRInput.Button fireButton = VRInput.Button.LIndexTrigger;
    public VRInput.Button energyButton = VRInput.Button.LHandTrigger;
    public VRInput.Button pauseButton = VRInput.Button.Start;
    public VRInput.Button recenterButton = VRInput.Button.Start;
    private VRTrigger accelerate;
    private VRTrigger brake;
    private VRTrigger fire;
    private VRTrigger energy;
    private VRTrigger pause;
    private VRTrigger recenter;
    public float chestControllerBalance = 0.5f;
    public ChestInput _chestInput = new ChestInput();
    public CounterSteerInput _handleBarInput = new CounterSteerInput();
    /// <summary>
    /// x is recomputed from twistSensitivity on every acceleration read; y (55) is the hand roll
    /// angle that gives zero throttle.
    /// </summary>
    private Vector2 _accelerationHandleRange = new Vector2(95, 55);
    public bool controllerVertical;
    public bool useAccelerationHandle;
    public float twistSensitivity = 1;
    public int mode;

    [JsonIgnore]
    public ISteerInput ChestInput => _chestInput;

    [JsonIgnore]
    public ISteerInput ControllerInput => _handleBarInput;

    /// <summary>
    /// Hand roll angle that gives full throttle: sensitivity 1 gives 95 degrees and sensitivity 0
    /// gives 65.
    /// </summary>
    [JsonIgnore]
    protected float AccelerationHandleRangeX => 65 + twistSensitivity * 30;

    /// <summary>
    /// Gamepad values move only 5% toward each new reading per call.
    /// </summary>
    private float _xBoxDampening = 0.95f;

    [SerializeField]
    private Vector2 _xboxInput = Vector2.zero;
    [SerializeField]
    private Vector2 _debugInput = Vector2.zero;

    /// <summary>
    /// Presets 1 and 2 keep the right triggers for throttle and brake and spread the other four
    /// actions over thumbstick clicks and the left triggers. Any other index restores the field
    /// defaults, where pause and recenter share Start.
    /// </summary>
    public void ResetMapping(int index)
    {
        switch(index)
        {
            case 1:
                accelerateButton = VRInput.Button.RIndexTrigger;
                brakeButton = VRInput.Button.RHandTrigger;
                fireButton = VRInput.Button.RThumbstickDown;
                energyButton = VRInput.Button.LThumbstickDown;
                pauseButton = VRInput.Button.LHandTrigger;
                recenterButton = VRInput.Button.LIndexTrigger;
                break;
            case 2:
                accelerateButton = VRInput.Button.RIndexTrigger;
                brakeButton = VRInput.Button.RHandTrigger;
                fireButton = VRInput.Button.LIndexTrigger;
                energyButton = VRInput.Button.LHandTrigger;
                pauseButton = VRInput.Button.LThumbstickDown;
                recenterButton = VRInput.Button.RThumbstickDown;
                break;
            default:
                accelerateButton = VRInput.Button.RIndexTrigger;
                brakeButton = VRInput.Button.RHandTrigger;
                fireButton = VRInput.Button.LIndexTrigger;
                energyButton = VRInput.Button.LHandTrigger;
                pauseButton = VRInput.Button.Start;
                recenterButton = VRInput.Button.Start;
                break;
        }

        Init();
    }

    public Vector2 GetInput(ControlMode controlMode)
    {
        // Kept in a serialized field so the last computed pair is visible in the inspector.
        _debugInput = new Vector2(ComputerSteer(), ComputeAcceleration());
        return _debugInput;
    }

    public void Init()
    {
        accelerate = VRInput.GetTrigger(accelerateButton);
        brake = VRInput.GetTrigger(brakeButton);
        fire = VRInput.GetTrigger(fireButton);
        energy = VRInput.GetTrigger(energyButton);
        pause = VRInput.GetTrigger(pauseButton);
        recenter = VRInput.GetTrigger(recenterButton);

        // Mode 2 forces head pointing and passes false to Haptics.Enable for index 0. Below, it
        // replaces fire, energy, pause and recenter with the fixed default buttons, ignoring the
        // stored fields for those four.
        JMonoSingleton<VRHandedInputSelector>.Instance.forceHeadPointing = mode == 2;
        JMonoSingleton<VRHandedInputSelector>.Instance.RefreshHandsVisibility();
        JMonoSingleton<Haptics>.Instance.Enable(0, mode != 2);

        if(mode == 2)
        {
            accelerate = VRInput.GetTrigger(accelerateButton);
            brake = VRInput.GetTrigger(brakeButton);
            fire = VRInput.GetTrigger(VRInput.Button.LIndexTrigger);
            energy = VRInput.GetTrigger(VRInput.Button.LHandTrigger);
            pause = VRInput.GetTrigger(VRInput.Button.Start);
            recenter = VRInput.GetTrigger(VRInput.Button.Start);
        }
    }

    /// <summary>
    /// Requires Init to have run, since accelerate is only assigned there.
    /// </summary>
    public float PressAccelerateTime => accelerate.PressTime;

    private float ComputerSteer()
    {
        switch (mode)
        {
            case 0:
                return ChestInput.Steer;
            case 1:
                (ControllerInput as CounterSteerInput).vertical = controllerVertical;
                // The handlebar input takes its axis choice from controllerVertical on every call.
                // chestControllerBalance 0 is pure chest, 1 is pure handlebar, and 0.5 is their
                // average.
                return Mathf.Lerp(ChestInput.Steer, ControllerInput.Steer, chestControllerBalance);
            case 2:
                // Both horizontal axes are added and clamped to -1..1, then smoothed.
                _xboxInput.x = Mathf.Lerp(Mathf.Clamp(Input.GetAxis("Horizontal") + Input.GetAxis("HorizontalRight"), -1f, 1f), _xboxInput.x, _xBoxDampening);
                return _xboxInput.x;
            default:
                return 0f;
        }
    }

    private float ComputeAcceleration()
    {
        // Refreshed on each call so a change to twistSensitivity applies immediately.
        _accelerationHandleRange.x = AccelerationHandleRangeX;
        if(mode == 2)
        {
            // Axis3 at -1, 0 and 1 maps to throttle 0, 0.5 and 1 before smoothing.
            _xboxInput.y = Mathf.Lerp(Mathf.Clamp01(0.5f + 0.5f * Input.GetAxis("Axis3")), _xboxInput.y, _xBoxDampening);
            return _xboxInput.y;
        }

        float acceleration = accelerate.Value;

        if (useAccelerationHandle)
        {
            // The right hand's roll replaces the trigger value. Angles between the full-throttle
            // angle and 270 clamp to it, and angles above 270 clamp to 55, which means no
            // throttle. With sensitivity 1, 75 degrees gives (55 - 75) / (55 - 95) = 0.5.
            acceleration = InputTracking.GetLocalRotation(XRNode.RightHand).eulerAngles.z;
            if (acceleration > _accelerationHandleRange.x && acceleration < 270)
                acceleration = _accelerationHandleRange.x;
            if (acceleration > 270)
                acceleration = _accelerationHandleRange.y;
            acceleration = Mathf.Clamp01((_accelerationHandleRange.y - acceleration) / (_accelerationHandleRange.y - _accelerationHandleRange.x));
        }

        var braking = brake.Value;
        var vr = 0f;

        // Braking dominates when it exceeds 0.1 or is at least the acceleration; otherwise
        // acceleration 0.6 maps to 0.8.
        if (braking >= acceleration || braking > 0.1f)
            vr = 0.5f - braking / 2;
        else
            vr = 0.5f + acceleration / 2;

        // No input at all falls back to the bike's autoBrake, which pulls the value below the 0.5
        // neutral point.
        if (Mathf.Max(acceleration, braking) < Mathf.Epsilon)
        {
            vr = 0.5f - (Globals.MainBike.Gears.gearSettings.autoBrake * 0.5f);
        }

        return vr;
    }

    public bool PressFire() => fire.IsDown();

    public bool PressEnergy() => energy.IsDown();

    public bool PressPause() => pause.IsDown();

    public bool PressRecenter() => recenter.IsDown();
}
