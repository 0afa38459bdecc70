using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Meltetor.StateMachines;
using UnityEngine;
using VRacer.Leaderboard;
using VRacerStart;
using Xunit;

/// <summary>
/// Races from the main menu, as the start joins them, ridden with the start's input events.
/// </summary>
public class RaceTests : GameTest
{
    internal static string UiState => StateManager.Instance.GetStateMachine("ui").CurrentStateFullId;
    internal static string GameState => StateManager.Instance.GetStateMachine("game").CurrentStateFullId;

    void BootToMenu()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
    }

    /// <summary>Opens a page by the buttons of the menus (1 for the first), plays, and starts at the start line.</summary>
    internal static void Play(params int[] buttons)
    {
        foreach (int button in buttons)
        {
            Program.Run("click NavButton(Clone)#" + button);
            Program.Run("seconds 1");
        }
        Program.Run("click Play");
        Program.Run("seconds 8");
        Program.Run("click Start");
    }

    internal static string Dashboard(string part)
    {
        Match m = Regex.Match(EngineHost.Screen(), "Dashboard/" + part + " \\[Text\\] \"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>
    /// Rides as a player watching the road: every quarter second the mouse steers toward the
    /// middle of the road (the start's tracks are rings of 150 m about the origin, ridden
    /// counter-clockwise, clockwise in reverse), at full throttle (or the pointer's height given),
    /// until done; gives what the dashboard showed.
    /// </summary>
    internal static List<string> Ride(Func<bool> done, double throttle = 1)
    {
        List<string> seen = new List<string>();
        Program.Run("down mouse");
        for (int i = 0; i < 2400 && !done(); i++)
        {
            Transform bike = Globals.MainBike.motoRoot.transform;
            Vector3 p = bike.position;
            int way = Globals.Track.reverse ? -1 : 1;
            double along = Math.Atan2(way * p.x, -way * p.z), heading = Math.Atan2(bike.forward.z, bike.forward.x);
            double error = (along - heading) * 180 / Math.PI;
            error -= 360 * Math.Round(error / 360);
            double steer = Math.Clamp(-(0.03 * error + way * 0.05 * (new Vector2(p.x, p.z).magnitude - 150)), -1, 1);
            Program.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0:F3} {1}", (steer + 1) / 2, throttle));
            Program.Run("seconds 0.25");
            if (i % 4 == 0) seen.Add(Dashboard("Lap") + " " + Dashboard("Position") + " " + Dashboard("Checkpoint"));
        }
        Program.Run("up mouse");
        return seen;
    }

    /// <summary>Steps through the podium's pages to the replay (the profile is saved on the way).</summary>
    internal static void ThroughThePodium()
    {
        for (int i = 0; i < 12 && UiState != "main.podium.replay"; i++)
        {
            Program.Run("click Next");
            Program.Run("seconds 8");
        }
    }

    [Fact]
    public void AQuickRaceEndsOnItsResultsAndTheRewardsOfThePlaceAreKept()
    {
        BootToMenu();
        Play(2, 1); // quick race, combat: five AI riders, three laps, weapons
        Transform bike = Globals.MainBike.motoRoot.transform;
        Vector3 along = bike.forward;
        List<string> seen = Ride(() => UiState == "main.podium.results");

        Assert.Contains(seen, s => s.StartsWith("Lap 1/3 position"));
        Assert.Contains(seen, s => s.StartsWith("Lap 3/3 position"));
        List<LeaderBoardItem> order = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.LastReadHighScore;
        Assert.Equal(6, order.Count);
        Assert.Equal(order.OrderBy(r => r.Time), order);
        int place = Globals.RaceResults.rank;
        Assert.Equal(place, order.FindIndex(r => r.IsUser) + 1);

        Progression progression = Globals.Settings.ProgressionToUse;
        int xp = progression.GetXP(place, Globals.GameContext.difficulty);
        int credits = progression.GetCredits(place, Globals.GameContext.difficulty);
        Assert.True(progression.GetXP(1, 1) > progression.GetXP(2, 1) && progression.GetXP(1, 2) > progression.GetXP(1, 1));
        Program.Run("seconds 1"); // the results fade in
        Program.Run("click Next");
        Program.Run("seconds 8");
        Assert.Equal("main.podium.rank", UiState);
        Assert.Contains("XPWon/Value [Text] \"" + xp + "\"", EngineHost.Screen());
        ThroughThePodium();
        Program.Run("click ReplayStep/Menu"); // the next race of the run starts facing as the first did, not the way it ended
        Program.Run("seconds 8");
        Play();
        Assert.Equal("startrace", GameState);
        Assert.True(Vector3.Angle(along, bike.forward) < 1);

        EngineHost.Reset();
        BootToMenu();
        Assert.Equal(xp, Globals.Profile.raceHistory.xp);
        Assert.Equal(credits, Globals.Profile.raceHistory.credits);
        Assert.Equal(place, Globals.Profile.raceHistory.entries.Single().rank);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheRaceThatReachesRankOneShowsTheModeItUnlocks()
    {
        BootToMenu();
        Play(2, 1);
        Ride(() => UiState == "main.podium.results");
        for (int i = 0; i < 4 && UiState != "main.podium.unlock"; i++)
        {
            Program.Run("click Next");
            Program.Run("seconds 8"); // the XP counted up
        }
        string screen = EngineHost.Screen();
        Assert.Contains("UnlockMode(Clone)/Label [Text] \"Rank 1: Time trial unlocked\"", screen);
        Assert.Contains("UnlockMode(Clone)/Rotater/Root/NavButton(Clone) [Button] \"Time trial\" (disabled)", screen);
    }

    [Fact]
    public void ATimeTrialRacesAnotherRidersGhostShowingTheSplitsAndKeepsOnlyABetterTimeRankedByItsTime()
    {
        BootToMenu();
        Globals.Profile.raceHistory.xp = Globals.Settings.ProgressionToUse.GetXPForRank(1); // the time trial's rank
        Program.Run("click NavButton(Clone)#6");
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
        Play(3);
        Ride(() => UiState == "main.podium.results");
        Assert.Equal(1, Globals.RaceResults.rank); // within the gold goal
        ThroughThePodium();
        string gamedata = Path.Combine(DataPath, "gamedata");
        string track = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoardTrackId;
        string board = Path.Combine(gamedata, "leaderboard_" + track + ".json");
        // the run becomes another rider's, as the riders sharing a machine's leaderboard leave theirs
        File.WriteAllText(board, File.ReadAllText(board).Replace("\"dummy\"", "\"rival\"").Replace("\"Player\"", "\"Rival\""));
        File.Move(Path.Combine(gamedata, "ghost_Player_" + track + ".ghost"), Path.Combine(gamedata, "ghost_Rival_" + track + ".ghost"));

        EngineHost.Reset();
        BootToMenu();
        Play(3);
        Assert.Contains("Rival", JMonoSingleton<OpponentManager>.Instance.RaceOpponents.Select(o => o.name));
        List<string> seen = Ride(() => UiState == "main.podium.results", 0.6); // slowly
        Assert.Contains(seen, s => s.Contains("Rival: "));
        Assert.True(Globals.RaceResults.time > Globals.GameContext.challengeGoals[2]);
        Assert.Equal(4, Globals.RaceResults.rank); // slower than the bronze goal: no medal

        ILeaderBoardManager leaderboard = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard;
        float best = leaderboard.TimeInLeaderboard;
        DateTime saved = File.GetLastWriteTimeUtc(board);
        Assert.False(leaderboard.SubmitScore(track, "Player", best + 1, LeaderboardMode.Time, null));
        Assert.Equal(saved, File.GetLastWriteTimeUtc(board));
        Assert.True(leaderboard.SubmitScore(track, "Player", best - 1, LeaderboardMode.Time, null));
        Assert.Contains(best - 1, leaderboard.LastReadHighScore.Where(r => r.IsUser).Select(r => r.Time));
        Assert.Equal(2, leaderboard.LastReadHighScore.Count(r => r.user == "Rival" || r.IsUser));
    }

    [Fact]
    public void PauseStopsTheRaceRestartRunsItAgainAndQuitLeavesNoResult()
    {
        BootToMenu();
        Program.Run("key Escape"); // outside a race: no pause
        Program.Run("frames 2");
        Assert.DoesNotContain("PauseWindow", EngineHost.Screen());
        Play(2, 1);
        Program.Run("down mouse");
        Program.Run("seconds 10");
        Program.Run("key Escape");
        Program.Run("frames 2");
        string time = Dashboard("Time");
        Program.Run("seconds 2");
        Assert.Equal(time, Dashboard("Time"));
        Program.Run("click PauseWindow/Resume");
        Program.Run("seconds 2");
        Assert.NotEqual(time, Dashboard("Time"));

        Program.Run("press Start");
        Program.Run("click PauseWindow/Restart");
        Program.Run("seconds 12");
        Assert.Equal("startline", GameState);
        Program.Run("click Start");
        Program.Run("seconds 8");
        Assert.Equal("racing", GameState);
        Program.Run("key Escape");
        Program.Run("click PauseWindow/Quit");
        Program.Run("seconds 10");

        Assert.Equal("main.selectmode.quickrace.combat", UiState);
        Program.Run("click Back/Back");
        Program.Run("click Back/Back");
        Assert.Equal("main.selectmode", UiState);
        Assert.Empty(Globals.Profile.raceHistory.entries);
        Assert.Equal(0, Globals.Profile.raceHistory.xp);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ALapCountsOnlyForwardAcrossTheLineAndCheckpointsAreNumberedByLap()
    {
        BootToMenu();
        Play(2, 1); // the track is loaded
        int segments = Globals.Track.TrackInfo.Count;
        Transform rider = new GameObject("rider").transform;
        ProgressTracker progress = new ProgressTracker(rider);
        List<int> laps = new List<int>(), checkpoints = new List<int>();
        progress.OnNewLap += (lap, total) => laps.Add(lap);
        progress.OnCheckPoint += checkpoint => checkpoints.Add(checkpoint);
        progress.Init(segments, 2, new List<float> { segments / 2f, segments / 4f });
        float at = 0.97f;
        void RideTo(float to) // along the ring, a hundredth of a lap a step
        {
            for (; Math.Abs(to - at) > 0.001f; at += Math.Sign(to - at) * 0.01f)
            {
                float angle = at * Mathf.PI * 2;
                rider.position = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * 150;
                progress.Update();
            }
        }

        RideTo(1.6f); // the start line, both checkpoints
        RideTo(0.95f); // back over the line: the lap is undone
        RideTo(2.3f); // the checkpoints again, the line, the first checkpoint of the next lap
        Assert.Equal(new[] { 0, -1, 0, 1 }, laps);
        Assert.Equal(new[] { 0, 1, 0, 1, 2 }, checkpoints);
        Assert.False(progress.Finished);
        RideTo(3.02f);
        Assert.True(progress.Finished);
        Assert.Equal(2, laps.Last());
    }

    [Fact]
    public void EachClickOnTheTrackListOrItsTabsLeavesOneOnAndANewTabRacesOneOfItsTracks()
    {
        BootToMenu();
        Globals.Profile.raceHistory.entries.Add(new RaceEntry { type = GameType.QuickRace, track = 1, rank = 1 }); // Moon Base won: Red Canyon opens
        Program.Run("click NavButton(Clone)#2");
        Program.Run("click NavButton(Clone)#1");
        Program.Run("seconds 1");
        foreach (int track in new[] { 2, 1, 1 })
            Program.Run("click Track(Clone)#" + track);
        Assert.Single(Regex.Matches(EngineHost.Screen(), "Track\\(Clone\\)#\\d+ \\[Toggle\\] on"));
        Assert.Contains("Track(Clone)#1 [Toggle] on", EngineHost.Screen()); // the chosen one's click keeps it
        Program.Run("click Tab(Clone)#2"); // more tracks
        Assert.Single(Regex.Matches(EngineHost.Screen(), "Tab\\(Clone\\)#\\d+ \\[Toggle\\] on"));
        Assert.Single(Regex.Matches(EngineHost.Screen(), "Track\\(Clone\\)#\\d+ \\[Toggle\\] on"));
        Program.Run("click Play");
        Assert.Equal("3", Globals.GameContext.trackId); // the tab's first track
    }

    [Fact]
    public void ATrackNotBoughtOpensTheStoreAndAnUnpaidPurchaseStartsNoRace()
    {
        BootToMenu();
        Globals.Profile.raceHistory.entries.Add(new RaceEntry { type = GameType.QuickRace, track = 1, rank = 1 }); // Moon Base won: Red Canyon opens
        Program.Run("click NavButton(Clone)#2");
        Program.Run("click NavButton(Clone)#1");
        Program.Run("seconds 1");
        Program.Run("click Track(Clone)#2"); // Red Canyon, part of the Star League pack
        Program.Run("click Play");
        Program.Run("seconds 1");
        Assert.Contains("Store(Clone)/Primary/Offer(Clone)#1/Buy [Button]", EngineHost.Screen());
        Program.Run("click Offer(Clone)#1/Buy");
        Program.Run("click Popup(Clone)/OK");
        Program.Run("seconds 1");
        Program.Run("click Store(Clone)/Close");
        Program.Run("click Play");
        Program.Run("seconds 1");

        Assert.Equal("main.selectmode.quickrace.combat", UiState);
        Assert.NotEqual("loading", GameState);
        Assert.Contains("Store(Clone)", EngineHost.Screen());
    }
}
