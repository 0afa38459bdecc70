/*
 * Builds a control vector. x is the tracked head's clamped horizontal position, and y comes from
 * head leaning or from the controllers, depending on the control mode. y is smoothed against its
 * previous value, and any other mode leaves y unchanged.
 */
using UnityEngine;

public class HeadInput : IExternalHardwareInput
{
	private BikeHeadTracker _tracker;

	private Vector2 _input;

	private float accelerationDampening = 0.5f;

	private float forwardLeaningDamp = 0.9f;

	public float PressAccelerateTime => 0f;

	public Vector2 GetInput(ControlMode controlMode)
	{
		if (_tracker == null)
		{
			// The tracker is looked up once, on the first call.
			_tracker = Object.FindObjectOfType<BikeHeadTracker>();
		}
		Vector2 headPositionClamped = _tracker.HeadPositionClamped;
		_input.x = headPositionClamped.x;
		switch (controlMode)
		{
		case ControlMode.Head:
			// Lerp(new, old, 0.9) keeps 90% of the old value, so with old 0 and new 1 the result
			// is 0.1, which gives heavy smoothing.
			_input.y = Mathf.Lerp(headPositionClamped.y, _input.y, forwardLeaningDamp);
			break;
		case ControlMode.Triggers:
			_input.y = Mathf.Lerp(JMonoSingleton<VRMeltetorHelper>.Instance.GetAccelerationFromControllers(useTriggers: true), _input.y, accelerationDampening);
			break;
		case ControlMode.TriggerAndRoll:
			_input.y = Mathf.Lerp(JMonoSingleton<VRMeltetorHelper>.Instance.GetAccelerationFromControllers(useTriggers: false), _input.y, accelerationDampening);
			break;
		}
		return _input;
	}
}
