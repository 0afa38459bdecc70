/*
 * Serializable data for one gear: a ratio, a curve and a colour that defaults to white.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GearData
{
    public float ratio;
    public AnimationCurve curve;
    public Color color = Color.white;
}
