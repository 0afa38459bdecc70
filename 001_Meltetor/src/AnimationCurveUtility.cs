using UnityEngine;

/// <summary>
/// AnimationCurve helpers.
/// </summary>
public static class AnimationCurveUtility
{
    /// <summary>
    /// Makes the curve piecewise linear: each key's in tangent becomes the slope of the segment
    /// before it and its out tangent the slope of the segment after it. The end keys have a single
    /// segment, whose slope they take on both sides.
    /// </summary>
    public static void ForceLinear(AnimationCurve curve)
    {
        if (curve == null)
        {
            return;
        }

        Keyframe[] keys = curve.keys;
        for (int i = 0; i < keys.Length; i++)
        {
            Keyframe key = keys[i];
            float before = i > 0 ? Slope(keys[i - 1], keys[i]) : 0f;
            float after = i < keys.Length - 1 ? Slope(keys[i], keys[i + 1]) : before;
            key.inTangent = i > 0 ? before : after;
            key.outTangent = after;
            keys[i] = key;
        }
        curve.keys = keys;
    }

    private static float Slope(Keyframe from, Keyframe to)
    {
        float dt = to.time - from.time;
        // Keys at the same time give a vertical step; a zero slope avoids an infinite tangent.
        if (Mathf.Abs(dt) < Mathf.Epsilon)
        {
            return 0f;
        }
        return (to.value - from.value) / dt;
    }
}
