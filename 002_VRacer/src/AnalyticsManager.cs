/*
 * Sends gameplay events to Unity Analytics once the player profile has loaded with internet
 * available. Start subscribes to the server manager's profile-loaded event, which starts data
 * collection and sets _ready. Until then every Log method returns at once, so earlier events are
 * dropped rather than held. Each Log method wraps its recording in a lambda and hands it to Wait,
 * which releases recordings one at a time through a shared queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Analytics;
using UnityEngine;
using VRacer.DataModel;
using Event = Unity.Services.Analytics.Event;

public class AnalyticsManager : JMonoSingleton<AnalyticsManager>
{
    public int unfinishedRaces;
    public int finishedRaces;
    /// <summary>
    /// Set only by the profile-loaded handler, and only when internet is available; every Log
    /// method checks it first.
    /// </summary>
    private bool _ready;

    void Start()
    {
        JMonoSingleton<ServerManager>.Instance.OnProfileLoaded += (profile) =>
        {
            // Without internet the handler leaves _ready false, so analytics stays off unless the
            // event fires again.
            if (JMonoSingleton<ServerManager>.Instance.NoInternet)
            {
                return;
            }

            AnalyticsService.Instance.StartDataCollection();
            profile.AggregateStats();
            _ready = true;
        };
    }

    public void LogTrackPlayed()
    {
        if (!_ready)
        {
            return;
        }

        finishedRaces++;
        // The event is built inside the lambda, so track, mode and type are read from Globals when
        // the delayed callback runs, at least half a second later, not at this call.
        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(new RaceEvent() { track = Globals.GameContext.trackId, mode = Globals.GameMode.ToString(), type = Globals.GameType.ToString() }); }));
    }

    /// <summary>
    /// Each nested event class passes its event name to the base constructor and stores values
    /// through write-only properties as named parameters.
    /// </summary>
    private class UnlockEvent : Event
    {
        public string type
        {
            set => SetParameter("type", value);
        }

        public string data
        {
            set => SetParameter("data", value);
        }

        public UnlockEvent() : base("unlock")
        {
        }
    }

    private class AchievementEvent : Event
    {
        public string type
        {
            set => SetParameter("type", value);
        }

        public int level
        {
            set => SetParameter("level", value);
        }

        public AchievementEvent() : base("achievement")
        {
        }
    }

    private class RaceStatEvent : Event
    {
        public string type
        {
            set => SetParameter("type", value);
        }

        public int count
        {
            set => SetParameter("count", value);
        }

        public RaceStatEvent() : base("raceStat")
        {
        }
    }
    
    private class RaceEvent : Event
    {
        public string track
        {
            set => SetParameter("track", value);
        }

        public string type
        {
            set => SetParameter("type", value);
        }

        public string mode
        {
            set => SetParameter("mode", value);
        }

        public RaceEvent() : base("race")
        {
        }
    }

    private class JoinRoomEvent : Event
    {
        public int playerCount
        {
            set => SetParameter("playerCount", value);
        }

        public JoinRoomEvent() : base("joinRoom")
        {
        }
    }

    public void LogUnlock(Unlocked item)
    {
        if (!_ready)
        {
            return;
        }

        // Joins the unlock values with commas; for example, 3 and 7 become "3,7".
        var data = "";
        foreach (var v in item.data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                data += ",";
            }

            data += v.ToString();
        }

        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(new UnlockEvent() { type = item.type.ToString(), data = data }); }));
    }

    public void LogJoinRoom(int playerCount)
    {
        if (!_ready)
        {
            return;
        }

        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(new JoinRoomEvent() { playerCount = playerCount }); }));
    }

    public void LogAchievement(AchievementBase achievement)
    {
        if (!_ready)
        {
            return;
        }

        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(new AchievementEvent() { type = achievement.id, level = achievement.CompletedLevels }); }));
    }

    public void LogRaceStat(string type, int count)
    {
        if (!_ready)
        {
            return;
        }

        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(new RaceStatEvent() { type = type, count = count }); }));
    }

    public void Log(string evt)
    {
        if (!_ready)
        {
            return;
        }

        StartCoroutine(Wait(() => { AnalyticsService.Instance.RecordEvent(evt); }));
    }

    public void LogSocialNetwork(string type)
    {
        if (!_ready)
        {
            return;
        }
    }

    [ContextMenu("TestLogEvent")]
    void TestLogEvent()
    {
        LogRaceStat("missiles", 1);
    }

    /// <summary>
    /// Spaces recordings apart. After 0.5 s the call enqueues a unique token and polls every 0.27 s
    /// until that token is at the head. It then records, holds the head 0.5 s more, and dequeues.
    /// For three calls in one frame, the first records at about 0.5 s and frees the queue at 1.0 s;
    /// the second polls at 0.77 s and 1.04 s, so it records at about 1.04 s.
    /// </summary>
    IEnumerator Wait(Action callback)
    {
        yield return new WaitForSeconds(0.5f);
        var o = new object();
        _wait.Enqueue(o);
        while (_wait.Peek() != o)
        {
            yield return new WaitForSeconds(0.27f);
        }

        callback.Invoke();

        yield return new WaitForSeconds(0.5f);

        _wait.Dequeue();
    }

    /// <summary>
    /// Shared by all running Wait coroutines; only the callback whose token is at the head may run.
    /// </summary>
    Queue<object> _wait = new Queue<object>();
}
