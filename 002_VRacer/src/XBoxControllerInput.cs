/*
 * Gamepad input whose axis assignment follows the control mode, returning smoothed steering in
 * -1..1 and throttle in 0..1 with 0.5 neutral.
 */
using UnityEngine;

public class XBOXControllerInput : IExternalHardwareInput
{
    public float PressAccelerateTime => 0;

    private float dampening = 0.95f;

    private Vector2 _input;

    public Vector2 GetInput(ControlMode controlMode)
    {
        float steering = 0;
        float acceleration = 0;
        // Stick and GamePadLeft steer with Horizontal and throttle with VerticalRight; the other
        // pair swaps them; any other mode leaves both at 0 apart from Axis3.
        if (controlMode == ControlMode.Stick || controlMode == ControlMode.GamePadLeft)
        {
            steering = Input.GetAxis("Horizontal");
            acceleration = Input.GetAxis("VerticalRight");
        }
        else if (controlMode == ControlMode.StickLeftHanded || controlMode == ControlMode.GamePad)
        {
            steering = Input.GetAxis("HorizontalRight");
            acceleration = Input.GetAxis("Vertical");
        }
        // Axis3 is subtracted in every mode, so a positive value lowers the throttle.
        acceleration -= Input.GetAxis("Axis3");

        var input = new Vector2(Mathf.Clamp(steering, -1, 1), Mathf.Clamp01(0.5f + 0.5f * acceleration));
        // Moves 5% toward the new value per call.
        _input = Vector2.Lerp(input, _input, dampening);
        return _input;
    }
}
