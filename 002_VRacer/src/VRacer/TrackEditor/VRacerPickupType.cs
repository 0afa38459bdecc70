namespace VRacer.TrackEditor
{
    /// <summary>
    /// Segment type numbers the editor compares with CustomSegmentBase.Type. Reset is the end
    /// connector that takes the track back to its start line: it is never selected, removed or
    /// given pickups.
    /// </summary>
    public static class VRacerPickupType
    {
        public const int Reset = -1;
    }
}
