/*
 * Adapts a user-defined VRInputMapping to the bike's input interface. The constructor installs
 * InputProxy triggers only for actions that have at least one trigger mapped, and leaves the
 * others as they were. Each frame, GetInput combines head or steering input with the pedal values
 * into a steer/throttle pair. Throttle 0.5 is neutral, values above it accelerate and values below
 * it brake.
 */
using UnityEngine;

public class CustomInput : IExternalHardwareInput
{
    private BikeHeadTracker _tracker;
    private Vector2 _input;
    private VRInputMapping customMapping;
    private bool _recenter;
    private float accelerationDampening = 0.5f;
    private float forwardLeaningDamp = 0.9f;

    public CustomInput(VRInputMapping mapping)
    {
        customMapping = mapping;

        if (customMapping != null && customMapping.Fire != null && customMapping.Fire.triggers.Count > 0)
            JMonoSingleton<InputProxy>.Instance.PressFire = new InputProxy.InputTrigger(PressFire);

        if (customMapping != null && customMapping.RefillEnergy != null && customMapping.RefillEnergy.triggers.Count > 0)
            JMonoSingleton<InputProxy>.Instance.PressEnergy = new InputProxy.InputTrigger(PressEnergy);

        // UI selection through the fire trigger only applies when the mapping uses the camera ray.
        if (customMapping != null && customMapping.cameraRay && customMapping.Fire != null && customMapping.Fire.triggers.Count > 0)
            JMonoSingleton<InputProxy>.Instance.ValidateUISelection = new InputProxy.InputTrigger(PressUI);

        if (customMapping != null && customMapping.Pause != null && customMapping.Pause.triggers.Count > 0)
            JMonoSingleton<InputProxy>.Instance.PressPause = new InputProxy.InputTrigger(PressPause);

        if (customMapping != null && customMapping.Recenter != null && customMapping.Recenter.triggers.Count > 0)
        {
            JMonoSingleton<InputProxy>.Instance.PressRecenter = new InputProxy.InputTrigger(PressRecenter);
            // Each press sets a flag that PressRecenter consumes, so one press reports true a
            // single time.
            foreach (VRTriggerOld trigger in customMapping.Recenter.triggers)
                trigger.OnPress += () => _recenter = true;
        }

        Debug.Log("Using custom input mapping");
    }

    public Vector2 GetInput(ControlMode controlMode)
    {
        if (_tracker == null)
            _tracker = Object.FindObjectOfType<BikeHeadTracker>();

        // Head control reads the tracker, which is looked up lazily above.
        if (customMapping.headControl)
            _input.x = _tracker.HeadPositionClamped.x;
        else
            _input.x = customMapping.Steering.Value;

        float acceleration = customMapping.Accelerate.Value;
        float braking = customMapping.Brake.Value;
        float vr = 0f;

        // Brake wins whenever it exceeds 0.1 or is at least the acceleration. For example,
        // acceleration 0.8 with brake 0.05 gives 0.9, but with brake 0.2 it gives 0.4.
        if (braking >= acceleration || braking > 0.1f)
            vr = 0.5f - braking / 2;
        else
            vr = 0.5f + acceleration / 2;

        // With neither pedal pressed, the gear settings' autoBrake pulls the value below neutral;
        // autoBrake 1 gives 0.
        if (Mathf.Max(acceleration, braking) < Mathf.Epsilon)
            vr = 0.5f - (Globals.MainBike.Gears.gearSettings.autoBrake * 0.5f);

        // Moves halfway from the previous value toward the new one each call, so going from 0.5 to
        // a target of 0.9 yields 0.7.
        _input.y = Mathf.Lerp(vr, _input.y, accelerationDampening);
        return _input;
    }

    public float PressAccelerateTime => 0;

    private bool PressFire() => customMapping.Fire.Value > 0;

    private bool PressEnergy() => customMapping.RefillEnergy.Value > 0;

    private bool PressPause()
    {
        if (customMapping.Pause.Value > 0)
            Debug.Log("press pause)");

        return customMapping.Pause.Value > 0;
    }

    private bool PressUI() => PressFire() || (customMapping.RefillEnergy != null && PressEnergy());

    private bool PressRecenter()
    {
        if (_recenter)
        {
            _recenter = false;
            return true;
        }

        return false;
    }
}
