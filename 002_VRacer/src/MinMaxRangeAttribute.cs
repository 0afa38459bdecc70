/*
 * Attribute carrying a minimum and maximum float bound, set at construction and read-only
 * afterwards.
 */
using System;
using UnityEngine;


public class MinMaxRangeAttribute : Attribute
{
    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Min { get; private set; }

    public float Max { get; private set; }
}
