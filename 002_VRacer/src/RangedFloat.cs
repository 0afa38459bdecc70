/*
 * Serializable pair of minimum and maximum floats, editable in the Unity inspector.
 */
using System;
using UnityEngine;

[Serializable]
public struct RangedFloat
{
	public float minValue;
	public float maxValue;
}
