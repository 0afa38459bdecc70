/*
 * A straight along +Z for length units, raised by the height curve plus the roll offset. For
 * absolute heights, Prepare records the segment's own local y, so the curve's delta is measured
 * from there.
 */
using UnityEngine;


public class TrackSegmentStraight : TrackSegment
{
	public SegmentStraight settings = new SegmentStraight();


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
public class SegmentStraight:SegmentBase, ITrackSegment
{
	public float length = 100;
	public FloatCurve height = new FloatCurve();



	public Vector3 Position(float t)
	{
		var h = height.GetValue(t) + RollVerticalOffset(t);
		return t * length * Vector3.forward + h * Vector3.up;
	}

	public Vector3 Forward(float t)
	{
		// Dividing the per-t height slope by Length gives rise per unit of run: a linear rise of
		// 10 over 100 tilts forward by 0.1.
		return (Vector3.forward+height.GetValueDerivative(t)/Length*Vector3.up).normalized;
	}

	public Vector3 Up(float t)
	{
		return Quaternion.AngleAxis(CombinedRoll(t), Forward(t)) * Vector3.Cross(Forward(t), Vector3.right);
	}

	public Vector3 Right(float t)
	{
		return Quaternion.AngleAxis(CombinedRoll(t), Forward(t)) * Vector3.right;
	}

	public float Length
	{
		get
		{
			return length;
		}
	}

	public float SlopeOutDerivative
	{
		get
		{
			var k = height.slope.keys;
			var o = k[k.Length-1];
			// Slope leaving the segment: the last key's incoming tangent, scaled to height units
			// per unit of length.
			return o.inTangent * height.GetHeightDelta / Length;
		}
	}

	public void SetSlopeInDerivative(float d)
	{
		var h = height.GetHeightDelta;
	}
}
