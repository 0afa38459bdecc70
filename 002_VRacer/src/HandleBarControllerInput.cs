/*
 * Handlebar steering from the height or depth difference between the two controllers, with
 * throttle from VRMeltetorHelper given the inverse of twist.
 */
using Meltetor.VR;
using UnityEngine;

public class HandleBarControllerInput : IExternalHardwareInput
{
    public float range = 0.6f;
    public float controllerDistance = 0.3f;
    public float controllerMinDistance = 0.05f;
    public bool yAxis = true;
    public bool twist;

    public float PressAccelerateTime => 0;

    public Vector2 GetInput(ControlMode controlMode)
    {
        float acceleration = JMonoSingleton<VRMeltetorHelper>.Instance.GetAccelerationFromControllers(!twist);

        var local = VRController.Controllers[1].transform.localPosition - VRController.Controllers[0].transform.localPosition;
        // When the controllers are closer sideways than controllerMinDistance, only x remains, so
        // steering reads 0.
        if (Mathf.Abs(local.x) < controllerMinDistance)
        {
            local.y = 0;
            local.z = 0;
        }

        local = local.normalized;
        // Dividing by -range inverts the sign: y 0.3 with range 0.6 steers -0.5.
        return new Vector2(Mathf.Clamp(((yAxis ? local.y : local.z) / -range), -1, 1), acceleration);
    }
}
