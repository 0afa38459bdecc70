/*
 * Supplies a 2D input vector for a given control mode, plus how long accelerate is pressed.
 */
using UnityEngine;

public interface IExternalHardwareInput {
	Vector2 GetInput (ControlMode controlMode);
	float PressAccelerateTime { get; }
}
