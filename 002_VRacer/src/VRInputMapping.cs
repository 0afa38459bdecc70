using System;

/// <summary>
/// A user-defined mapping of the bike's actions onto input axes and buttons, read from JSON.
/// headControl steers with the head; cameraRay also lets fire or energy confirm the UI.
/// </summary>
[Serializable]
public class VRInputMapping
{
    public VrTriggerEvent Accelerate;
    public VrTriggerEvent Brake;
    public VrTriggerEvent Steering;
    public VrTriggerEvent Fire;
    public VrTriggerEvent RefillEnergy;
    public VrTriggerEvent Pause;
    public VrTriggerEvent Recenter;
    public bool headControl;
    public bool cameraRay;
}
