/*
 * Records the path a car takes after leaving the track and turns it into a time penalty. The path
 * starts at the exit point, and each AddPoint adds the distance from the last point. Compute then
 * compares that distance with the on-track distance between the exit and re-entry points. Delta is
 * cached on first read, so all points should be added before it is read.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OffTrackPenalty
{
    private float _lengthOffTrack;
    private float _delta;
	[SerializeField]
    private float _penaltyTime;
    private List<Vector3> _debugLine = new List<Vector3>();
    public string result;
    public Vector3 ExitPoint => _debugLine[0];
    public Vector3 ReentryPoint => _debugLine[_debugLine.Count - 1];
    public float Delta
    {
        get
        {
            // Zero marks "not yet computed", so a delta of exactly zero is recomputed on every
            // read.
            if (_delta == 0)
            {
                _delta = LengthOnTrack - _lengthOffTrack;
            }
			
			return _delta;
        }
    }
    public float PenaltyTime => _penaltyTime;
    public OffTrackPenalty(Vector3 exit)
    {
        _debugLine.Add(exit);
    }

    public void AddPoint(Vector3 position)
    {
        // This measures from the previous last point, so it must run before the Add; going from
        // (0,0,0) to (3,4,0) adds 5.
        _lengthOffTrack += (position - ReentryPoint).magnitude;
        _debugLine.Add(position);
    }
    public void Compute(Vector2 penaltyShortcut, Vector2 penaltyTime)
    {
        result = $"Delta={Delta} / off={Mathf.RoundToInt(_lengthOffTrack)} vs on track={Mathf.RoundToInt(LengthOnTrack)}";
        if (Delta > penaltyShortcut.x)
        {
            // With a shortcut range of (10,30), a Delta of 20 gives a proportion of 0.5, so the
            // penalty lands halfway through the range. A Delta above 30 clamps to penaltyTime.y.
            var proportion = Mathf.Clamp01((Delta - penaltyShortcut.x) / (penaltyShortcut.y - penaltyShortcut.x));
            _penaltyTime = Mathf.Lerp(penaltyTime.x, penaltyTime.y, proportion);
        }
    }

    public float LengthOnTrack => Track.currentTrack.TrackInfo.LengthOnTrack(ExitPoint, ReentryPoint);
}
