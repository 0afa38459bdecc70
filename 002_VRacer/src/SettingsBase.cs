using System;
using System.Collections.Generic;
using VRacer.TrackEditor;

/// <summary>
/// Saved settings every custom-track segment has: its length, the height and slope it ends
/// with, the bank it ends with (degrees), its widths (left border, road, right border), its
/// profile and its pickup rows (null when it has none).
/// </summary>
[Serializable]
public class SettingsBase
{
    public const float DefaultLength = 100f;
    public const float DefaultTrackWidth = 16f;
    public const float DefaultBorderWidth = 4.5f;

    public float length;
    public float height;
    public float outRoll;
    public float outTangent;
    public float lbW;
    public float tW;
    public float rbW;
    public int profile;
    public List<SegmentPickups> pickups;

    /// <summary>
    /// Gives unset (zero or negative) lengths and widths their defaults, so old or partial saves
    /// still give a usable segment.
    /// </summary>
    public void FixDefaultValues()
    {
        if (length <= 0f)
            length = DefaultLength;
        if (tW <= 0f)
            tW = DefaultTrackWidth;
        if (lbW <= 0f)
            lbW = DefaultBorderWidth;
        if (rbW <= 0f)
            rbW = DefaultBorderWidth;
        if (profile < 0)
            profile = 0;
    }

    /// <summary>
    /// Carries on from the segment before: same length, widths, profile and bank. Height, slope
    /// and pickups stay this segment's own.
    /// </summary>
    public void CopyFromPreviousSegment(SettingsBase previous)
    {
        length = previous.length;
        lbW = previous.lbW;
        tW = previous.tW;
        rbW = previous.rbW;
        profile = previous.profile;
        outRoll = previous.outRoll;
    }
}
