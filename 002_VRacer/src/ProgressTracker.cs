/*
 * Tracks a racer's progress around a looped track, measured in segments, and counts laps,
 * checkpoints and the finish. Init stores the counts and sorted checkpoints, then calls Reset.
 * Update runs each frame: it asks Globals.Track for the nearest segment position, detects
 * wrap-arounds forward or backward, raises the callbacks, and recomputes full progress and the
 * final time.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ProgressTracker
{
    Transform _root;

    [SerializeField]
    int _segmentCount;
    [SerializeField]
    int _totalLapCount;
    [SerializeField]
    float _lastProgress;
    [SerializeField]
    float _actualProgress;

    [SerializeField]
    float _finalTime;

    

    bool _started;

    [SerializeField]
    int _currentLap = -1;
    [SerializeField]
    List<float> _checkpoints;

    [SerializeField] float _fullProgress = 0;

    public System.Action<int, int> OnAdvanceStep;
    public System.Action<int> OnCheckPoint;
    public System.Action<int, int> OnNewLap;
    public System.Action OnCrossStartLine;
    public System.Action OnCrossEndLine;

    public float ProgressFromStartLineInMeters;

    /// <summary>
    /// Race time in milliseconds at the end of each lap, accumulated from the start.
    /// </summary>
    public List<int> _accumulatedLapTime = new List<int>();

    [SerializeField]
    int _nextCheckpointIndex;

    public ProgressTracker(Transform root)
    {
        _root = root;
    }

    public void Init(int lapSegmentCount, int totalLapCount, List<float> checkpoints)
    {
        _totalLapCount = totalLapCount;
        _segmentCount = lapSegmentCount;
        _checkpoints = checkpoints;
        _checkpoints.Sort();
        Reset();
    }

    public void Reset()
    {
        // Starts near the end of the lap so that reaching the first segments counts as a forward
        // wrap. With 100 segments it starts at 98, and the first crossing moves _currentLap from
        // -1 to 0.
        _lastProgress = _segmentCount - 2;
        _fullProgress = 0;
        _finalTime = 0;
        _started = false;
        _currentLap = -1;
        _nextCheckpointIndex = 0;

        _accumulatedLapTime.Clear();
    }

    public bool Finished { get { return _currentLap == _totalLapCount; } }

    public float NormalizedProgress
    {
        get
        {
            if (_segmentCount <= 0)
                return 0;
            // Includes completed laps, so the result can exceed 1. Lap 1 at segment 50 of 100
            // gives 150/100 = 1.5.
            return _fullProgress / _segmentCount;
        }
    }

    public float Full
	{
        get
		{
            return _fullProgress;
		}
	}

    public float ProgressOnLapInSegments
    {
        get
        {
            return _actualProgress;
        }
    }

    /// <summary>
    /// Before the start, lap -1 is treated as 0. This uses TrackInfo.Count rather than
    /// _segmentCount.
    /// </summary>
    public int CurrentSegmentIncludingLap
    {
        get
        {
            if (!Finished)
                return Mathf.Max(0, _currentLap) * (Globals.Track.TrackInfo.Count) + Mathf.FloorToInt(_lastProgress);
            else
                return _totalLapCount * (Globals.Track.TrackInfo.Count);
        }
    }

    public int LapCount { get { return _totalLapCount; } }
    public int CurrentLap { get { return _currentLap; } }

    public float FinalTime
    {
        get
        {
            return _finalTime;
        }
    }

    public int FinalTimeInt
    {
        get { return Mathf.RoundToInt(_finalTime * 1000); }
    }

    /// <summary>
    /// Lap time is the difference between consecutive accumulated entries. [60000, 125000] gives
    /// 65000 for lap 1; a lap with no entry gives -1.
    /// </summary>
    public int LapTime(int lap)
	{
        if(lap>= 0 && _accumulatedLapTime.Count > lap)
		{
            int mul = _accumulatedLapTime[lap];
            if(lap > 0)
			{
                mul -= _accumulatedLapTime[lap-1];
			}
            return mul;
		}
        return -1;
	}

    /// <summary>
    /// Update recomputes _fullProgress, so a forced value lasts only until the next Update.
    /// </summary>
    public void ForceProgress(float progress)
	{
        _fullProgress = progress;
	}

    public void ForceFinalTime(float time)
	{
        _currentLap = _totalLapCount;
        _finalTime = time;
	}

    public void Update()
    {
        //stop ticking after finishline
        if (Finished)
        {
            // After the finish, progress advances one segment per second, and the track search is
            // seeded from that value.
            _lastProgress += Time.deltaTime;
            _actualProgress = Globals.Track.NearestTrackSegmentDetailed(_root.position, Mathf.FloorToInt(_lastProgress));
            _fullProgress = _currentLap * _segmentCount + _lastProgress;
            sideOnTrack = Globals.Track.TrackInfo.NormalizedPositionOnNearestSegment(_root.position, Mathf.FloorToInt(_actualProgress));
            return;
        }
        float p = Globals.Track.NearestTrackSegmentDetailed(_root.position, Mathf.FloorToInt(_lastProgress));
        sideOnTrack = Globals.Track.TrackInfo.NormalizedPositionOnNearestSegment(_root.position, Mathf.FloorToInt(p));


        ProgressFromStartLineInMeters = Globals.Track.TrackInfo.Length * _currentLap
            + Globals.Track.ProgressFromStartLineInMeters(_root.position, Mathf.FloorToInt(p));

        if (OnAdvanceStep != null)
        {
            // Fires only when the integer segment changes, passing the old and the new segment.
            if (Mathf.Abs(Mathf.FloorToInt(p) - Mathf.FloorToInt(_lastProgress)) >= 1)
            {
                OnAdvanceStep(Mathf.FloorToInt(_lastProgress), Mathf.FloorToInt(p));
            }
        }

        bool lapChanged = false;

        // Forward wrap: with 100 segments, going from 95 to 2 passes both the 90% test and the 10%
        // test.
        if (p < _lastProgress &&
            _lastProgress > _segmentCount * .9f &&
            p < _segmentCount * .1f)
        {
            // The start crossing (lap -1) records nothing. The count check stops a lap that is
            // crossed again after reversing from being recorded twice.
            if (_currentLap >= 0 && _accumulatedLapTime.Count <= _currentLap)
            {
                _accumulatedLapTime.Add(Mathf.RoundToInt(JMonoSingleton<TimeManager>.Instance.CurrentRaceTime * 1000));
            }

            //finishline
            _currentLap++;

            ProgressFromStartLineInMeters = Globals.Track.TrackInfo.Length * _currentLap
			+ Globals.Track.ProgressFromStartLineInMeters(_root.position, Mathf.FloorToInt(p));


            // _started is set only when a listener exists, so without one the event can fire
            // later.
            if (!_started && _currentLap == 0)
            {
                if(OnCrossStartLine != null)
                {
                    _started = true;
                    OnCrossStartLine();
                }
            }
            lapChanged = true;
            _finalTime = JMonoSingleton<TimeManager>.Instance.CurrentRaceTime;
            if (OnNewLap != null)
            {
                OnNewLap(_currentLap, _totalLapCount);
            }
        }
        // The mirror of the forward test: going from 2 back to 95 counts as driving backwards over
        // the line.
        if (_lastProgress < p &&
            p > _segmentCount * .9f &&
            _lastProgress < _segmentCount * .1f)
        {
            //on a reculé
            Debug.Log("Backwards...");
            _currentLap--;
            lapChanged = true;
            if (OnNewLap != null)
            {
                OnNewLap(_currentLap, _totalLapCount);
            }
        }

        // Only the next checkpoint in order is tested, so at most one fires per Update. The id
        // passed counts across laps: with 4 checkpoints, lap 1 and index 2 give 6.
        if (!lapChanged && OnCheckPoint != null && _checkpoints != null && _checkpoints.Count > 0)
        {
            if (_lastProgress < _checkpoints[_nextCheckpointIndex] && p >= _checkpoints[_nextCheckpointIndex]) 
            {
                OnCheckPoint(_nextCheckpointIndex + _currentLap * _checkpoints.Count);
                _nextCheckpointIndex = (_nextCheckpointIndex + 1) % _checkpoints.Count;
            }
        }

        _lastProgress = p;
        _actualProgress = _lastProgress;
        // Once finished, the fraction within the lap is dropped, so progress equals laps times
        // segments.
        _fullProgress = _currentLap * _segmentCount + (!Finished ? p : 0);

        // OnCrossEndLine fires in the Update that reaches the final lap. Later Updates take the
        // early return at the top.
        if (Finished)
        {
            _finalTime = JMonoSingleton<TimeManager>.Instance.CurrentRaceTime;
            if(OnCrossEndLine != null)
			{
                OnCrossEndLine();
			}
        }
        else
        {
            // While racing, the final time is the running race time offset by Timer.MAXTIME.
            _finalTime = Timer.MAXTIME + JMonoSingleton<TimeManager>.Instance.CurrentRaceTime;
        }
    }

    /// <summary>
    /// Called when this bike won the race
    /// </summary>
    public void SimulateEndOfRace()
    {
        // Raises only the lap callback with the total laps. _currentLap is not changed, so
        // Finished stays as it was.
        if (OnNewLap != null)
        {
            OnNewLap(_totalLapCount, _totalLapCount);
        }
    }

    /// <summary>
    /// Set on each Update from the track's normalized position on the nearest segment.
    /// </summary>
    public float sideOnTrack;
};
