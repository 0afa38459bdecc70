/*
 * Routes leaderboard requests to the right manager and builds the keys scores are stored under.
 * The internal lookup checks game type first (weekly challenge, multiplayer) and then game mode,
 * picking local or node-server boards from the server type. GetLeaderBoard refreshes the chosen
 * manager before returning it, so every LeaderBoard access triggers a Refresh. Track-id helpers
 * compose board keys from the game context, and the submit methods push the finished race's
 * results through the current board. SelectedGhosts filters the last-read high scores into the
 * race's ghost list.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.Leaderboard;
using VRacer.Server;

public class LeaderBoardService : JMonoSingleton<LeaderBoardService>
{
    /// <summary>
    /// Inspector-assigned boards, used when the server type is neither Local nor ZENTEFEN.
    /// </summary>
    public NodeServerLeaderBoardManager gstimeTrialLeaderboard;
    public NodeServerLeaderBoardManager gsweeklyChallengeLeaderboard;
    public NodeServerLeaderBoardManager gsNeonLeaderboard;

    /// <summary>
    /// Used when the server type is Local or ZENTEFEN.
    /// </summary>
    public LocalLeaderBoardManager timeTrialLocalLeaderboard;
    public LocalLeaderBoardManager weeklyChallengeLocalLeaderboard;

    public LocalLeaderBoardPointManager neonLocalLeaderboard;

    public bool readTopTen;

    /// <summary>
    /// The top-ten read is honoured only in the editor; SelectedGhosts reads the field directly,
    /// without this check.
    /// </summary>
    public bool ReadTopTen { get { return readTopTen && Application.isEditor; } }

    public PropertyController<int> friendsOnly = new PropertyController<int>(0);
    public PropertyController trackId = new PropertyController("null");

    protected override void Awake()
    {
        base.Awake();

        if (GameManager.Exists)
        {
            // Subscribes only if GameManager exists when this Awake runs; the lookup refreshes the
            // board before Init is called.
            GameManager.Instance.OnInit += () =>
            {
                ILeaderBoardManager currentLeaderboard= GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace);
                currentLeaderboard.Init();
            };
}
    }

    public ILeaderBoardManager LeaderBoard
    {
        get
        {
            return GetLeaderBoard(Globals.GameMode, Globals.GameType);
        }
    }

    public ILeaderBoardManager GetLeaderBoard(GameMode mode, GameType type)
    {
        ILeaderBoardManager mgr = GetLeaderBoardInternal(mode, type);
        if (mgr != null)
        {
            // Refresh runs on every lookup, including through the LeaderBoard property, so
            // repeated access repeats the refresh.
            mgr.Refresh(mode, type);
        }

        return mgr;
    }

    private ILeaderBoardManager GetLeaderBoardInternal(GameMode mode, GameType type)
    {
        // A UnitTestLeaderBoardManager on the same object overrides all routing.
        UnitTestLeaderBoardManager unitTest = GetComponent<UnitTestLeaderBoardManager>();
        if (unitTest != null)
            return unitTest;

        // Game type is checked before mode, so weekly challenge and multiplayer ignore the mode;
        // other types fall through to the mode switch.
        switch (type)
        {
            case GameType.WeeklyChallenge:
                // Local and ZENTEFEN servers use the local boards; any other server type uses the
                // node-server boards.
                if (Globals.ServerType == ServerType.Local || Globals.ServerType == ServerType.ZENTEFEN)
                {
                    return weeklyChallengeLocalLeaderboard;
                }
                else
                {
                    return gsweeklyChallengeLeaderboard;
                }

            case GameType.MultiPlayer:
                // Yields null if this object has no QuickRaceLeaderBoardManager component.
                return GetComponent<QuickRaceLeaderBoardManager>();
        }

        switch (mode)
        {
            case GameMode.TimeTrial:
                if (Globals.ServerType == ServerType.Local || Globals.ServerType == ServerType.ZENTEFEN)
                {
                    return timeTrialLocalLeaderboard;
                }
                else
                {
                    return gstimeTrialLeaderboard;
                }

            case GameMode.Eliminator:
            case GameMode.Combat:
                return GetComponent<QuickRaceLeaderBoardManager>();                

            case GameMode.FreeForAll:
                return GetComponent<QuickRaceLeaderBoardManager>();

            case GameMode.MineAttack:
                if (Globals.ServerType == ServerType.Local || Globals.ServerType == ServerType.ZENTEFEN)
                {
                    return neonLocalLeaderboard;
                }
                else
                {
                    return gsNeonLeaderboard;
                }

            default:
                // Unlisted modes have no board, and GetLeaderBoard then returns null without
                // refreshing.
                return null;
        }
    }

    /// <summary>
    /// Quick-race key, or null for any other game type or mode: track "12" with 3 laps and gear
    /// index 1 gives "12_3_1", and MineAttack gives "12_neon".
    /// </summary>
    public string LeaderBoardTrackId
    {
        get
        {
            if (Globals.GameType != GameType.QuickRace)
                return null;
            switch (Globals.GameMode)
            {
                case GameMode.TimeTrial:
                    return Globals.GameContext.trackId + "_" + Globals.GameContext.lapCount.ToString() + "_" + Globals.GameContext.gearSettingsIndex.ToString();

                case GameMode.MineAttack:
                    return Globals.GameContext.trackId + "_neon";
            }
            return null;
        }
    }

    /// <summary>
    /// Same composition as above for a given track, applied whatever the game type.
    /// </summary>
    public string GetLeaderBoardTrackId(string trackId)
    {
        if (Globals.GameMode == GameMode.MineAttack)
        {
            return trackId + "_neon";
        }

        return trackId + "_" + Globals.GameContext.lapCount.ToString() + "_" + Globals.GameContext.gearSettingsIndex.ToString();
    }

    public string WeeklyChallengeLeaderBoardTrackId
    {
        get
        {
            // Uses index 1 when no challenge is loaded; challenge 4 in league 2 gives
            // "weekly_4_2".
            return WeeklyChallengeLeaderBoardId(JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge != null ? JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index : 1, JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value);
        }
    }

    public string WeeklyChallengeLeaderBoardId(int index, int cc)
    {
        return "weekly_" + index + "_" + cc;
    }

    /// <summary>
    /// Adds a new component on every call, so callers should reuse the returned manager.
    /// </summary>
    public ILeaderBoardManager SpawnLeaderboardManager()
    {
        if (Globals.ServerType == ServerType.Local || Globals.ServerType == ServerType.ZENTEFEN)
        {
            return gameObject.AddComponent<LocalLeaderBoardManager>();
        }
        else
        {
            return gameObject.AddComponent<NodeServerLeaderBoardManager>();   
        }
    }

    /// <summary>
    /// Weekly challenge, career, multiplayer and training return inside the first switch; other
    /// types continue to mode-based submission.
    /// </summary>
    public void SubmitHighScore()
    {
        switch(Globals.GameType)
        {
            case GameType.WeeklyChallenge:
                if (Globals.GameContext.raceValid)
                {
                    // Only valid races are submitted; once submission completes, the callback
                    // exports the public leaderboard.
                    LeaderBoard.SubmitScore(WeeklyChallengeLeaderBoardTrackId, Globals.Profile.name, JMonoSingleton<TimeManager>.Instance.FinalTime, LeaderboardMode.Time, (list)=>
                    {
                        JMonoSingleton<WeeklyChallengeManager>.Instance.ExportPublicLeaderboard();
                    });
                }
            return;

            case GameType.Career:
                return;

            case GameType.MultiPlayer:
                return;

            case GameType.Training:
                return;
        }

        switch (Globals.GameMode)
        {
            case GameMode.TimeTrial:
                if (Globals.GameContext.raceValid)
                {
                    LeaderBoard.SubmitScore(LeaderBoardTrackId, Globals.Profile.name, JMonoSingleton<TimeManager>.Instance.FinalTime, LeaderboardMode.Time, null);
                }
                break;
            case GameMode.MineAttack:
                // Mine attack scores are submitted whether or not the race is valid, as points
                // rather than time.
                LeaderBoard.SubmitScore(LeaderBoardTrackId, Globals.Profile.name, JMonoSingleton<MineAttackRaceState>.Instance.TotalScore, LeaderboardMode.Score, null);
                break;
        }

        // Notifies about custom tracks only when a node server service is registered and
        // connected.
        if(Globals.GameContext.IsCustomTrack && JServices.Exists<INodeServer>() && JServices.Get<INodeServer>().Connected)
        {
            JServices.Get<INodeServer>().NotifyPlayedCustomTrack(Globals.GameContext.trackId);
        }
    }

    /// <summary>
    /// Acts only with AI opponents: it resets the board and submits each opponent's final time
    /// under the current key.
    /// </summary>
    public void SubmitQuickRaceHighScore()
    {
        if (Globals.OpponentsAreAI)
        {
            LeaderBoard.Reset();
            foreach (Opponent o in OpponentManager.Instance.RaceOpponents)
            {
                LeaderBoard.SubmitScore(LeaderBoardTrackId, o.name, o.bike.progress.FinalTime, LeaderboardMode.Time, null);
            }

            int prev = 0;
            // Entries above 10000000 become the previous entry plus 1000–1499 (the integer Range
            // excludes 1500). With previous 95000 and item 20000000, the item becomes 96000–96499;
            // a first entry gets 1000–1499.
            foreach (LeaderBoardItem item in LeaderBoard.LastReadHighScore)
            {
                if (item.data > 10000000)
                {
                    item.data = prev + UnityEngine.Random.Range(1000, 1500);
                }

                prev = item.data;
            }

            Debug.Log(string.Format("Setting leaderboard entries on {0}", LeaderBoard));
            foreach (LeaderBoardItem item in LeaderBoard.LastReadHighScore)
            {
                Debug.Log(string.Format("Leaderboard entry: {0} {1}", item.user, item.Time));
            }
        }
    }

    public List<LeaderBoardItem> SelectedGhosts
    {
        get
        {
            List<LeaderBoardItem> hs = GetLeaderBoard(Globals.GameMode, Globals.GameType).LastReadHighScore;
            List<LeaderBoardItem> selected = new List<LeaderBoardItem>();

            // Holds the index in selected where the user's entry lands, or -1 if the user is
            // absent.
            int playerId = -1;
            List<string> opponents = new List<string>(OpponentManager.Instance.opponentNames);

            foreach (LeaderBoardItem r in hs)
            {
                if (r.IsUser)
                {
                    // Set before the add, so it equals the index the user's entry gets when its
                    // name is not an opponent's.
                    playerId = selected.Count;
                }

                if (!opponents.Contains(r.user))
                {
                    selected.Add(r);
                }
            }

            if (selected.Count > playerId && playerId >= 0)
            {
                selected.RemoveAt(playerId);
            }

            // Time trial uses the ghost count from local settings; everything else uses 5.
            int minGhost = Globals.IsTimeTrial ? JMonoSingleton<LocalSettingsManager>.Instance.Settings.ghosts.Value : 5;

            if (readTopTen) playerId = -1;

            // With 8 entries, playerId 3 and minGhost 5: the removal at index 3 leaves 7, the
            // front loop drops two to reach 5, and the tail loop removes none.
            if (Globals.IsTimeTrial || Globals.OpponentsAreAI)
            {
                // remove player
                if (playerId > 0 && selected.Count > playerId)
                {
                    selected.RemoveAt(playerId);
                }

                // retirer des X premiers...
                for (int i = 0; i < playerId - 1; i++)
                {
                    if (selected.Count > minGhost)
                    {
                        selected.RemoveAt(0);
                    }
                }

                // retirer des derniers...
                while (selected.Count > minGhost)
                {
                    selected.RemoveAt(selected.Count - 1);
                }

            }

            JLog("selected ghosts count=" + selected.Count);

            return selected;
        }
    }
}
