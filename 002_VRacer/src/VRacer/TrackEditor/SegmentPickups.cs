using System;
using System.Collections.Generic;

namespace VRacer.TrackEditor
{
    /// <summary>
    /// One pickup row on a custom-track segment: pos is the slot along the segment (one slot per
    /// colliderSpacing of length), config holds one value per pickup across the row: 0 empty,
    /// 1 turbo, 2 weapon.
    /// </summary>
    [Serializable]
    public class SegmentPickups
    {
        public int pos;
        public List<short> config;
    }
}
