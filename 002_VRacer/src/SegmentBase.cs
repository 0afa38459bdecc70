/*
 * Banking shared by the segment shapes: roll eases from -inRoll to -outRoll along EaseInOut, plus
 * the additionalRoll curve. RollVerticalOffset raises the section by rollCenterOffset times the
 * sine of the absolute roll, so an offset of 2 at 30 degrees gives 1.
 */
using UnityEngine;

public class SegmentBase
{
	public float InRoll
	{
		get
		{
			return inRoll;
		}
		set
		{
			inRoll = value;
		}
	}

	public float OutRoll
	{
		get
		{
			return outRoll;
		}
		set
		{
			outRoll = value;
		}
	}

	/// <summary>
	/// 内倒法度+外倒法度
	/// </summary>
	public float CombinedRoll(float t)
	{
		return Mathf.Lerp(-InRoll, -OutRoll, CurveUtils.EaseInOut(t))
			+ additionalRoll.GetValue(t);
	}

	[HideInInspector]
	[Range(-155, 155)]
	public float inRoll;


	[Range(-155, 155)]
	public float outRoll;

	/// <summary>
	/// 横断側壁部の下端が入口側と出口側で異なる場合の下端部の高低差（入口側>出口側で設定）
	/// </summary>
	public float rollCenterOffset = 0;

	public float RollVerticalOffset(float t)
	{
		return rollCenterOffset * Mathf.Sin(Mathf.Abs(CombinedRoll(t)) * Mathf.Deg2Rad);
	}

	public FloatCurve additionalRoll =  new FloatCurve();


}
