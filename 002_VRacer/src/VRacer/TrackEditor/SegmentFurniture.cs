using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace VRacer.TrackEditor
{
    /// <summary>
    /// One furniture run of a custom track: the scenery chosen for each side (data[0] left,
    /// data[1] centre, data[2] right, as indices into the skin's libraries) from the end of the
    /// run before it up to its own end. The end is a point on a segment, at fraction t of it; it is
    /// saved as the segment's index i in the track's segment list (PrepareSave) and linked back to
    /// the segment after loading (PostLoad).
    /// </summary>
    [Serializable]
    public class SegmentFurniture
    {
        public int[] data = new int[3];
        public int i;
        public float t = 1f;

        private CustomSegmentBase _segment;

        public SegmentFurniture()
        {
        }

        /// <summary>
        /// A run ending at fraction t of segment (its end by default).
        /// </summary>
        public SegmentFurniture(CustomSegmentBase segment, float t = 1f)
        {
            _segment = segment;
            this.t = t;
        }

        /// <summary>
        /// Valid while its end segment still exists and is part of the track.
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get { return _segment != null && CustomTrackManager.Instance.Segments.Contains(_segment); }
        }

        /// <summary>
        /// The runs of the track being edited, which this run belongs to.
        /// </summary>
        private static List<SegmentFurniture> EditedRuns
        {
            get { return SequenceEditor.Exists ? SequenceEditor.Instance.Furniture : null; }
        }

        /// <summary>
        /// Distance from the start line to the end of this run; a run whose segment is gone ends
        /// with the track.
        /// </summary>
        public float EndLengthOnTrack()
        {
            if (_segment == null)
                return CustomTrackManager.Instance.Length;
            return CustomTrackManager.Instance.LengthFromStart(_segment, t);
        }

        /// <summary>
        /// Distance from the start line to the start of this run: the end of the run before it in
        /// the edited track, 0 for the first.
        /// </summary>
        public float StartLengthOnTrack()
        {
            List<SegmentFurniture> runs = EditedRuns;
            int index = runs == null ? -1 : runs.IndexOf(this);
            return index > 0 ? runs[index - 1].EndLengthOnTrack() : 0f;
        }

        /// <summary>
        /// The run after this one in the edited track, null for the last.
        /// </summary>
        public SegmentFurniture Next()
        {
            List<SegmentFurniture> runs = EditedRuns;
            int index = runs == null ? -1 : runs.IndexOf(this);
            return index >= 0 && index < runs.Count - 1 ? runs[index + 1] : null;
        }

        public Vector3 EndWorldPosition()
        {
            if (_segment == null)
                return CustomTrackManager.Instance.WorldPosition(EndLengthOnTrack(), Vector3.zero, 0.5f);
            return _segment.WorldPosition(t, 0.5f);
        }

        /// <summary>
        /// Moves the end of the run to the end of the track (the end of its last segment).
        /// </summary>
        public void RefreshSegment()
        {
            List<CustomSegmentBase> segments = CustomTrackManager.Instance.Segments;
            if (segments.Count > 0)
                RefreshSegment(segments[segments.Count - 1], 1f);
        }

        public void RefreshSegment(CustomSegmentBase segment, float t)
        {
            _segment = segment;
            this.t = t;
            int index = CustomTrackManager.Instance.Segments.IndexOf(segment);
            if (index >= 0)
                i = index;
        }

        public void PrepareSave(List<CustomSegmentBase> segments)
        {
            if (_segment == null)
                return;
            int index = segments.IndexOf(_segment);
            if (index >= 0)
                i = index;
        }

        public void PostLoad(List<CustomSegmentBase> segments)
        {
            if (data == null || data.Length < 3)
            {
                int[] sides = new int[3];
                if (data != null)
                    Array.Copy(data, sides, data.Length);
                data = sides;
            }
            _segment = i >= 0 && i < segments.Count ? segments[i] : null;
        }

        /// <summary>
        /// Copies the saved data only; the copy is linked to its segment by PostLoad.
        /// </summary>
        public SegmentFurniture Clone()
        {
            SegmentFurniture res = new SegmentFurniture();
            res.data = (int[])data.Clone();
            res.i = i;
            res.t = t;
            return res;
        }
    }
}
