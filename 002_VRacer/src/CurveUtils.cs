/*
 * Smoothstep curve and its slope, used to ease roll, loop radius and loop rotation between a
 * segment's ends.
 */
using UnityEngine;

public static class CurveUtils
{
	/// <summary>
	/// 三次多项式，过点(0,0),(1,1),且在这两点的导数为0
	/// </summary>
	public static float EaseInOut(float x ){
		return -2 * x * x * x + 3 * x * x;
	}
	/// <summary>
	/// EaseInOut的导数
	/// </summary>
	public static float EaseInOutDerivative(float x){
		return -6 * x * x + 6 * x;
	}
}
