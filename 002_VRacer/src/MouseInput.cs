/*
 * Input used outside VR: keyboard axes on the PC version, otherwise mouse position while the left
 * button is held.
 */
using UnityEngine;

public class MouseInput : IExternalHardwareInput
{
    public bool autoAccelerate;

    public MouseInput(bool autoAccelerate)
    {
        this.autoAccelerate = autoAccelerate;
    }

    private Vector2 _input;
    private float _pressTime;

    public float PressAccelerateTime => _pressTime;

    public Vector2 GetInput(ControlMode controlMode)
    {
        if(PCVersion.pcVersion)
        {
            _input.x = Input.GetAxis("Horizontal");
            // With autoAccelerate, throttle stays at 1.
            _input.y = autoAccelerate ? 1 : Input.GetAxis("Vertical");
        }
        else
        {
            // Records when the button went down, which is reported as PressAccelerateTime.
            if (Input.GetMouseButtonDown(0))
                _pressTime = Time.time;

            if (Input.GetMouseButton(0))
            {
                // The horizontal screen position maps to -1..1: three quarters across gives 0.5.
                _input.x = 2 * Mathf.Clamp01(Input.mousePosition.x / Screen.width) - 1;
                _input.y = autoAccelerate ? 1 : Mathf.Clamp01(Input.mousePosition.y / Screen.height);
            }
            else
            {
                // Released input decays by 10% each call instead of snapping to zero.
                _input.x *= 0.9f;
                if (!autoAccelerate)
                    _input.y *= 0.9f;
            }
        }

        return _input;
    }
}
