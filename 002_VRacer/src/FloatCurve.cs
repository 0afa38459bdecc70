/*
 * Height change shaped by slope over t from 0 to 1; with absolute set, value is a target height,
 * and absoluteStartHeight is subtracted from it to give the delta.
 */
using UnityEngine;

[System.Serializable]
public class FloatCurve
{
	public float value;
	public bool absolute;
	[HideInInspector]
	public float absoluteStartHeight;
	public AnimationCurve slope = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

	public float GetHeightDelta
	{
		get
		{
			return absolute ? value - absoluteStartHeight : value;
		}
	}

	public float GetValue(float t)
	{
		return GetHeightDelta * slope.Evaluate(t);
	}

	public float GetValueDerivative(float t)
	{
		const float step = 0.01f;
		// A one-sided difference of width 0.01 that stays inside 0..1: backward above t 0.5,
		// forward otherwise.
		var delta = t > 0.5f ? slope.Evaluate(t) - slope.Evaluate(t - step) : slope.Evaluate(t + step) - slope.Evaluate(t);
		return GetHeightDelta * delta / step;
	}
}
