/*
 * A vertical loop: the point pitches through -360 degrees around a centre one radius above the
 * start. Its radius grows by radiusEndOffset, and it eases sideways by offset and yaws by
 * rotation. Up applies inRoll and outRoll but not additionalRoll.
 */
using UnityEngine;

public class TrackSegmentLoop : TrackSegment
{
	public SegmentLoop settings = new SegmentLoop();

	protected override void Init()
	{
		_settings = settings;
	}
}

[System.Serializable]
public class SegmentLoop:SegmentBase, ITrackSegment
{

	Quaternion Rotate(float t)
	{
		return Quaternion.Euler(0, CurveUtils.EaseInOut(t) * rotation, 0);
	}

	public float offset = 20;
	public float rotation = 0;
	public float radius = 30;
	public float radiusEndOffset = 10;

	float Radius(float t)
	{
		return radius + CurveUtils.EaseInOut(t) * radiusEndOffset;
	}

	public Vector3 Position(float t)
	{
		return Rotate(t) *	(radius * Vector3.up
							+ Quaternion.Euler(t * -360, 0, 0) * Vector3.down * Radius(t)
							+ CurveUtils.EaseInOut(t) * offset * Vector3.right);
	}

	public Vector3 Forward(float t)
	{
		return Rotate(t) * Quaternion.Euler(t * -360, 0, 0) * Vector3.forward;
	}

	public Vector3 Up(float t)
	{
		var v = Rotate(t) * Quaternion.Euler(t * -360, 0, 0) * Vector3.up;
		return Quaternion.AngleAxis(Mathf.Lerp(-InRoll, -OutRoll, CurveUtils.EaseInOut(t)), Forward(t)) * v;
	}

	public Vector3 Right(float t)
	{
		return Vector3.Cross(Up(t), Forward(t)).normalized;
	}

	public float Length
	{
		get
		{
			// Circumference at the mean radius: radius 30 with end offset 10 gives 35 × 2π ≈
			// 219.9.
			return (radius + radiusEndOffset/2) * Mathf.Deg2Rad * 360;
		}
	}

	public float SlopeOutDerivative
	{
		get
		{
			return 0;
		}
	}

	public void SetSlopeInDerivative(float d)
	{
	}
}
