/*
 * Keeps race time for the player with a lap timer that advances only when FixedUpdateTimer is
 * called, and an optional countdown whose expiry is checked each Update and reported through a
 * callback. The time, frame and display properties fall back to zero or a fixed string when no
 * timer exists, and in multiplayer CurrentRaceTime reads the game-state controller instead.
 * Checkpoint times for this race are appended as the main bike raises checkpoint events, and are
 * compared with best-race timings loaded for the leaderboard track to give signed deltas.
 * LoadCheckPointTimingsBestRace must run before a race, or OnCheckPoint records nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeManager : JMonoSingleton<TimeManager>
{
    private float _previousLeaderboardTime;

    private ForwardTimerManualUpdate _currentLap;

    private CountDownTimer _countdownTimer;
    public float debugCurrentTime;
    public float debugglobalTimer;

    public int CurrentRaceFrameInt => (_currentLap != null)?_currentLap.CurrentFrameInt:0;
    public float CurrentRaceFrame => (_currentLap != null)?_currentLap.CurrentFrame:0;
    /// <summary>
    /// The lap timer wins whenever it exists, so the multiplayer controller's time is read only
    /// after CancelLapTimer or before any lap timer has started.
    /// </summary>
    public float CurrentRaceTime => (_currentLap != null) ? _currentLap.Current : (Globals.GameType == GameType.MultiPlayer)? JMonoSingleton<MultiGameStateController>.Instance.RaceTime : 0;

    /// <summary>
    /// The lap timer's setter clamps negative values to zero.
    /// </summary>
    public void ForceCurrentRaceFrameInt(int value)
    {
        if (_currentLap != null)
            _currentLap.CurrentFrameInt = value;
    }

    public string CurrentOrFinalTimeDisplay
    {
        get
        {
            // The countdown is checked first, so in countdown modes the remaining time is shown
            // even though StartCountDownTimer also runs a lap timer.
            if (_countdownTimer != null)
                return _countdownTimer.DisplayCurrentOrFinal();
            if (_currentLap != null)
                return _currentLap.DisplayCurrentOrFinal();
            return "0:00:000";
        }
    }

    public float NormalizedCountDownTime
    {
        get{
            if (_countdownTimer == null) return 0;
            return _countdownTimer.NormalizedTime; 
        }
    } 
    
    
    /// <summary>
    /// Reads the countdown without a null check, so call it only between StartCountDownTimer and
    /// StopCountDownTimer.
    /// </summary>
    public float CountDownTime => _countdownTimer.Current;
    

    /// <summary>
    /// FinalTime starts at -1 and is set only by Stop, so this stays null until StopLapTimer has
    /// run.
    /// </summary>
    public string FinalTimeDisplay => (_currentLap != null && _currentLap.FinalTime > 0) ? _currentLap.DisplayCurrentOrFinal() : null;
    public string PreviousLeaderboardTimeDisplay => Timer.Display(_previousLeaderboardTime);
    
    public float PreviousLeaderboardTime => _previousLeaderboardTime;

    /// <summary>
    /// Comes from the player's bike progress, not from the lap timer kept here.
    /// </summary>
    public float FinalTime => JMonoSingleton<OpponentManager>.Instance.Player.bike.progress.FinalTime;

    public bool TimerExists => _currentLap != null;

    /// <summary>
    /// Floored to whole milliseconds, for example 83.4567 s becomes 83456.
    /// </summary>
    public int FinalTimeInt => Mathf.FloorToInt(FinalTime * 1000);

    public void StartLapTimer()
    {
        // Each call replaces any running lap timer, so frame count and time restart from zero.
        _currentLap = new ForwardTimerManualUpdate();
        _currentLap.Start();
        if (JMonoSingleton<GameManager>.Instance != null
            && JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard != null)
            _previousLeaderboardTime = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.TimeInLeaderboard;
    }

    /// <summary>
    /// A fresh lap timer is started alongside the countdown, so race time and checkpoint timings
    /// still work in countdown modes.
    /// </summary>
    public void StartCountDownTimer(float time, Action onFinished)
    {
        _countdownTimer = new CountDownTimer(time);
        _countdownTimer.Start();
        _countdownTimer.OnFinished += onFinished;
        _currentLap = new ForwardTimerManualUpdate();
        _currentLap.Start();
        
    }

    public void IncreaseCountDownTimer(float amount)
    {
        if (_countdownTimer != null)
            _countdownTimer.AddTime(amount);
    }

    public void StopCountDownTimer()
    {
        // Drops the countdown without raising OnFinished, and the display then falls back to the
        // lap timer.
        _countdownTimer = null;
    }

    public void IncrementLapTimer(float inc)
    {
        if (_currentLap != null)
            _currentLap.IncrementTime(inc);
    }
    public void CancelLapTimer()
    {
        // Unlike StopLapTimer, this discards the timer, so TimerExists turns false and the race
        // time and frame properties fall back.
        _currentLap = null;
    }

    public void StopLapTimer()
    {
        if (_currentLap != null)
        {
            _currentLap.Stop();
            JLog(_currentLap.FinalTime.ToString());
        }
    }

    /// <summary>
    /// Runs as a coroutine and polls once per frame until the main bike exists, then subscribes
    /// once to its checkpoint event.
    /// </summary>
    IEnumerator Start()
    {
        while (Globals.MainBike == null)
        {
            yield return new WaitForEndOfFrame();
        }
        Globals.MainBike.progress.OnCheckPoint += OnCheckPoint;
    }
    void Update()
    {
        if (_countdownTimer != null)
            _countdownTimer.CheckFinished();
    }

    /// <summary>
    /// Each call advances the lap by one step of animationSpeed frames; the global shader time
    /// follows the lap time, or is pinned to 100000 when no lap runs.
    /// </summary>
    public void FixedUpdateTimer()
    {
        if (_currentLap != null)
        {
            _currentLap.IncrementFrame();
            debugCurrentTime = _currentLap.Current;
            Shader.SetGlobalFloat("_GlobalTime", _currentLap.Current);
        }
        else {
            Shader.SetGlobalFloat("_GlobalTime", 100000);
        }

        debugglobalTimer = Shader.GetGlobalFloat("_GlobalTime");
    }

    #region Checkpointing

    public List<float> CheckPointTimingsThisRace { get; set; }

    public List<float> CheckPointTimingsBestRace { get; set; }

    public void LoadCheckPointTimingsBestRace()
    {
        if (Globals.IsTimeTrial)
        {
            var leaderboardTrackId = Globals.GameType == GameType.WeeklyChallenge
                ? JMonoSingleton<LeaderBoardService>.Instance.WeeklyChallengeLeaderBoardTrackId
                : JMonoSingleton<LeaderBoardService>.Instance.LeaderBoardTrackId;
            CheckPointTimingsBestRace = Globals.Profile.LoadCheckPoints(leaderboardTrackId);
            CheckPointTimingsThisRace = new List<float>();
        }
        else
        {
            CheckPointTimingsBestRace = new List<float>();
            CheckPointTimingsThisRace = new List<float>();
        }
    }

    /// <summary>
    /// Returns null when no best time exists for this index. positive is true when slower than the
    /// best, for example 42.5 s now against 41.0 s gives +1.5 and "+1:500".
    /// </summary>
    public string GetCheckPointDelta(int checkpointIndex, out bool positive)
    {
        positive = true;
        if (CheckPointTimingsBestRace == null || CheckPointTimingsBestRace.Count <= checkpointIndex)
            return null;
        var delta = TimeManager.Instance.CurrentRaceTime - CheckPointTimingsBestRace[checkpointIndex];
        positive = delta > 0;
        return Timer.DisplayDeltaTime(delta);
    }

    /// <summary>
    /// The index is ignored, so times are stored in the order checkpoints are reached.
    /// </summary>
    public void OnCheckPoint(int index)
    {
        if (CheckPointTimingsThisRace != null)
        {
            CheckPointTimingsThisRace.Add(CurrentRaceTime);
        }
    }

    #endregion
}
