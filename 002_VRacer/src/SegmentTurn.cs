/*
 * A flat arc of radius and angle degrees whose centre lies radius units to the turning side of the
 * start. Height and roll work as on the straight, and Prepare records the local y for absolute
 * heights.
 */
using UnityEngine;


public class TrackSegmentTurn : TrackSegment
{
	public SegmentTurn settings = new SegmentTurn();

	protected override void Init()
	{
		_settings = settings;
	}

	public override void Prepare()
	{
		if(settings.height.absolute)
		{
			settings.height.absoluteStartHeight = transform.localPosition.y;
		}
	}
}

[System.Serializable]
public class SegmentTurn:SegmentBase, ITrackSegment
{
	public bool rightTurn = true;

	public float radius = 100;
	[Range(1, 180)]
	public float angle = 90;
	public FloatCurve height = new FloatCurve();



	public Vector3 Position(float t)
	{
		var h = height.GetValue(t) + RollVerticalOffset(t);
		var v = rightTurn? 1: -1;
		// The start minus the rotated radius vector: a 90-degree right turn of radius 100 ends at
		// (100, 0, 100), heading +X.
		return (v * Vector3.right - v * (Quaternion.Euler(0, v * angle * t, 0) * Vector3.right)) * radius + h * Vector3.up;
	}

	public Vector3 Forward(float t)
	{
		var v = rightTurn ? 1 : -1;
		return (Quaternion.Euler(0, v * angle * t, 0) * Vector3.forward + height.GetValueDerivative(t) / Length * Vector3.up).normalized;
	}

	public Vector3 Up(float t)
	{
		return Vector3.Cross(Forward(t), Right(t)).normalized;
	}

	public Vector3 Right(float t)
	{
		// Horizontal right is world up crossed with forward, then rolled about forward; Up is
		// rebuilt from forward and this right.
		var up = Vector3.Cross(Vector3.up, Forward(t)).normalized;
		return Quaternion.AngleAxis(CombinedRoll(t), Forward(t)) * up;
	}

	public float Length
	{
		get
		{
			// Arc length: radius 100 at 90 degrees gives about 157.1.
			return radius * Mathf.Deg2Rad * angle;
		}
	}

	public float SlopeOutDerivative
	{
		get
		{
			var k = height.slope.keys;
			var o = k[k.Length - 1];
			return o.inTangent * height.GetHeightDelta / Length;
		}
	}

	public void SetSlopeInDerivative(float d)
	{
		var h = height.GetHeightDelta;
	}
}
