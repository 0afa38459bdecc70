/*
 * Tracks the current weekly challenge and its leaderboards. A nested timer turns UTC time into a
 * week index counted from a configured start day, and that index picks the track, turbo setting
 * and leaderboard to query. Score reads go through a leaderboard manager obtained in Awake, with
 * finished weeks cached. An export coroutine gathers the top ten for each of the three leagues
 * into a serialisable structure that can be posted as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VRacer.DataModel;
using VRacer.Leaderboard;
using VRacer.Server;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class WeeklyChallengeManager : JMonoSingleton<WeeklyChallengeManager>
{
    public int startMonth = 6;
    public int startDate = 18;
    public Canvas weeklyChallengeReplayOverlay;
    /// <summary>
    /// The week index is whole days since the start day divided by 7, so 10 days after gives 1.
    /// TimeLeft counts down to the end of week Index, and ChallengeOver becomes true once real time
    /// falls in a different week from the stored one.
    /// </summary>
    public class WeeklyChallengeTimer
    {
        private int _index;
        private DateTime _origin;

        public int Index => _index;
        private int ChallengeIndexAtCurrentTime => (DateTime.Now.ToUniversalTime() - _origin).Days / 7;
        public TimeSpan TimeLeft => (_origin + new TimeSpan(7 * (_index + 1), 0, 0, 0)).Subtract(DateTime.Now.ToUniversalTime());
        public bool ChallengeOver => ChallengeIndexAtCurrentTime != _index;

        public WeeklyChallengeTimer(int startDate, int startMonth, int offset)
        {
            // Origin is midnight UTC on the configured month and day; offset shifts the stored
            // index relative to the current week.
            _origin = new DateTime(2025, startMonth, startDate, 0, 0, 0, DateTimeKind.Utc);
            _index = ChallengeIndexAtCurrentTime + offset;
            Debug.Log("Week=" + _index);
        }

    }

    /// <summary>
    /// Keyed by week * 10 + league and holding only weeks other than the current one.
    /// </summary>
    private Dictionary<int, List<LeaderBoardItem>> _previousChallenges = new Dictionary<int, List<LeaderBoardItem>>();
    public ILeaderBoardManager WeeklyLeaderBoard => _leaderBoardManager;

    private WeeklyChallengeManager.WeeklyChallengeTimer _challenge;
    private ILeaderBoardManager _leaderBoardManager;

    protected override void Awake()
    {
        base.Awake();
        _challenge = new WeeklyChallengeManager.WeeklyChallengeTimer(startDate, startMonth, 0);
        JLog("Weekly challenge index: " + _challenge.Index);
        _leaderBoardManager = JMonoSingleton<LeaderBoardService>.Instance.SpawnLeaderboardManager();
    }

    public void RequestChallengeScores(int week, int cc, Action<List<LeaderBoardItem>> callback)
    {
        // Week 3 with league 2 gives key 32; keys stay unique while cc is below 10.
        int id = week * 10 + cc;
        
        if (_previousChallenges.ContainsKey(id))
        {
            callback.Invoke(_previousChallenges[id]);
            return;
        }
        
        _leaderBoardManager.ReadLeaderboard(
            JMonoSingleton<LeaderBoardService>.Instance.WeeklyChallengeLeaderBoardId(week, cc),
            false,
            LeaderboardMode.Time,
            10,
            (results) => {
                // The current week's scores can still change, so only other weeks are cached.
                if (week != Challenge.Index)
                {
                    _previousChallenges[id] = results;
                }

                callback.Invoke(results);
            },
            false);
    }
        

    public GameContext Context
    {
        get
        {
            // Without a connected node server there is no challenge context, and null is returned.
            if (JServices.Exists<INodeServer>() && JServices.Get<INodeServer>().Connected)
            {
                var c = GetChallengeContext(_challenge.Index);
                c.gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value;
                return c;
            }

            return null;
        }
    }

    public GameContext GetChallengeContext(int week)
    {
        // The week picks one of these 24 tracks with an offset of 2: week 0 uses entry 2, and week
        // 22 wraps back to entry 0. Turbo is on every third week, starting at week 1.
        var trackList = new int[]{ 1,3,2,4,105,6,110,7,11,9,112,8,14,115,16,101,102,5,10,111,12,114,15,116};
        return new GameContext()
        {
            trackId = trackList[(week + 2) % trackList.Length].ToString(),
            lapCount = 3,
            turbo = (week + 2) % 3 == 0,
            penalties = true
        };
    }
    
    

    public WeeklyChallengeManager.WeeklyChallengeTimer Challenge => _challenge;

    [ContextMenu("TestExport")]
    public void ExportPublicLeaderboard()
    {
        StartCoroutine(ExportToPublic());
    }

    public void ExportToDiscord()
    {
        _leaderBoardManager.ReadLeaderboard(
            JMonoSingleton<LeaderBoardService>.Instance.WeeklyChallengeLeaderBoardTrackId,
            false,
            LeaderboardMode.Time,
            10,
            (list) =>
            {
                GameContext ctx = GetChallengeContext(_challenge.Index);
                // The week number is shown 1-based, and the league comes from the saved league
                // setting rather than from the leaderboard read.
                string result = "Week #" + (_challenge.Index + 1) +
                                " | " + JMonoSingleton<TrackManager>.Instance.GetTrackById(ctx.trackId).name +
                                " | " + leagueName[JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value];
                string formatted = "";

                foreach (var e in list)
                {
                    // Builds one line per entry, joined by newlines, with the player name in
                    // double asterisks.
                    formatted += (string.IsNullOrEmpty(formatted) ? "" : "\n") + e.rank + ". **" + e.user + "** (" + e.Display + ")";
                }
            },
            false);
    }

    [Serializable]
    public class PublicLeaderBoard
    {
        public List<PublicLeaderBoardRace> races = new List<PublicLeaderBoardRace>();
    }

    [Serializable]
    public class PublicLeaderBoardRace
    {
        public int week;
        public string league;
        public string track;
        public List<PublicLeaderBoardEntry> entries = new List<PublicLeaderBoardEntry>();
    }
    
    [Serializable]
    public class PublicLeaderBoardEntry
    {
        public int rank;
        public string player;
        public string score;
    }

    private IEnumerator ExportToPublic()
    {
        _result = new PublicLeaderBoard();

        // Leagues are read one at a time. The race is added before its read so AggregateResults
        // fills the last race, and the wait on _next keeps the next race from being added before
        // this callback runs.
        for (int cc = 0; cc < 3; cc++)
        {
            _result.races.Add(GetRace(_challenge.Index, cc));
            _next = false;
            
            _leaderBoardManager.ReadLeaderboard(
                JMonoSingleton<LeaderBoardService>.Instance.WeeklyChallengeLeaderBoardId(_challenge.Index, cc),
                false,
                LeaderboardMode.Time,
                10,
                AggregateResults,
                false);

            while (!_next)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        if (Globals.Settings.postWeeklyToDiscord)
        {
            // The UTF-8 JSON goes out as a multipart file field named data, and the using block
            // disposes the request after it completes.
            string json = JsonConvert.SerializeObject(_result);
            byte[] body = System.Text.Encoding.UTF8.GetBytes(json);
            WWWForm form = new WWWForm();
            form.AddBinaryData("data", body, "public_leaderboard.json", "application/octet-stream");
            using (UnityWebRequest www = UnityWebRequest.Post("https://www.leaderboard-host.example/vracer/post.php", form))
            {
                yield return www.SendWebRequest();
            }
        }
    }

    private PublicLeaderBoardRace GetRace(int week, int cc)
    {
        PublicLeaderBoardRace race = new PublicLeaderBoardRace() { week = week, league = leagueName[cc] };
        GameContext ctx = GetChallengeContext(week);
        race.track = JMonoSingleton<TrackManager>.Instance.GetTrackById(ctx.trackId).name;
        return race;
    }

    /// <summary>
    /// Copies rank, user and display score into the most recently added race, then releases the
    /// wait loop in ExportToPublic.
    /// </summary>
    private void AggregateResults(List<LeaderBoardItem> list)
    {
        foreach(var item in list)
        { 
            PublicLeaderBoardEntry entry = new PublicLeaderBoardEntry();
            entry.rank = item.rank;
            entry.player = item.user;
            entry.score = item.Display;
            _result.races[_result.races.Count - 1].entries.Add(entry);
        }
        _next = true;
    }

    /// <summary>
    /// Indexed by the league number cc (0 to 2) and by the saved weeklyChallengeLeague setting.
    /// </summary>
    public string[] leagueName = new string[]{ "250cc League", "450cc League", "600cc League" };
    public string[] leagueId = new string[]{ "250cc", "450cc", "600cc" };
    /// <summary>
    /// Shared by ExportToPublic and AggregateResults while an export runs.
    /// </summary>
    private PublicLeaderBoard _result;
    private bool _next;
}
