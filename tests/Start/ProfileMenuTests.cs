/*
 * Covers the menus that read the profile: a race's results and achievements and how they are kept,
 * the XP leaderboard file, the credits store, clearing the profile, and restoring it from a save
 * point. Each test boots with Boot.Start on DataPath, drives the game through Program.Run events,
 * and checks the screen text, the profile in Globals and the files under DataPath. Several of them
 * reset the engine and boot again to check what was saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Meltetor;
using Newtonsoft.Json;
using UnityEngine;
using VRacer.DataModel;
using VRacer.Leaderboard;
using VRacerStart;
using Xunit;

/// <summary>
/// The profile, the achievements, the leaderboards and the credits store, from the start's boot
/// and its input events.
/// </summary>
public class ProfileMenuTests : GameTest
{
    const string List = "UI/States/MainPanel/ListScroll/Content/";

    /// <summary>
    /// The labelled screen dump, read fresh on each use so that it reflects the latest frame.
    /// </summary>
    static string Screen => EngineHost.Screen();

    static void Run(params string[] events)
    {
        foreach (string e in events) Program.Run(e);
    }

    void BootToMenu()
    {
        Boot.Start(DataPath);
        Run("seconds 12");
    }

    [Fact]
    public void ARaceIsListedOnItsResultsReachesAchievementsAndIsKeptInTheProfile()
    {
        BootToMenu();
        RaceTests.Play(2, 1);
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.results");
        Run("seconds 1");
        // The player's row from the last high-score read gives the time text expected on the
        // results screen.
        LeaderBoardItem player = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.LastReadHighScore.Single(r => r.user == "Player");
        // Result rows are numbered by rank, so the player's row carries the marker of
        // Globals.RaceResults.rank.
        string row = "Results(Clone)/Leaderboard/Entries/Entry(Clone)#" + Globals.RaceResults.rank;
        Assert.Contains(row + "/Rider [Text] \"Player\"", Screen);
        Assert.Contains(row + "/Time [Text] \"" + player.Display + "\"", Screen);
        Assert.Contains("Entry(Clone)#6/Rider", Screen);

        List<string> reached = new List<string>();
        // Up to 12 Next clicks, eight seconds apart, collect each achievement title shown, and
        // stop once the podium reaches its replay state.
        for (int i = 0; i < 12 && RaceTests.UiState != "main.podium.replay"; i++)
        {
            Match m = Regex.Match(Screen, "Achievement\\(Clone\\)/Title \\[Text\\] \"([^\"]*)\"");
            if (m.Success) reached.Add(m.Groups[1].Value);
            Run("click Next", "seconds 8");
        }
        Assert.Contains("Earner", reached); // the race's credits
        Assert.Contains("Globetrotter", reached); // three laps of a kilometre

        EngineHost.Reset();
        BootToMenu();
        Run("click NavButton(Clone)#5", "seconds 1");
        // Races won is 1 only when the player ranked first.
        Assert.Contains("Overview/Stats/Races [Text] \"Races: 1\\nRaces won: " + (player.rank == 1 ? 1 : 0), Screen);
        Run("click Profile/Tabs/Tab(Clone)#2", "seconds 1");
        // The Earner achievement's slot is found by its title, and its level is then read from the
        // same slot.
        Match earner = Regex.Match(Screen, "List/(Achievement\\(Clone\\)#\\d)/Title \\[Text\\] \"Earner\"");
        Assert.Contains(earner.Groups[1].Value + "/Level [Text] \"Level 2/3\"", Screen);
        Run("click Profile/Tabs/Tab(Clone)#3", "seconds 2");
        Assert.Contains("Leaderboards/Entries/Entry(Clone)/Rider [Text] \"Player\"", Screen);
        // The XP board's time column shows the profile's XP with thousands separators.
        Assert.Contains("Leaderboards/Entries/Entry(Clone)/Time [Text] \"" + Globals.Profile.raceHistory.xp.ToString("#,0") + "\"", Screen);
        Assert.Contains("Leaderboards/Entries/Entry(Clone)/PlayerRank/Rank [Text] \"1\"", Screen);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheXPLeaderboardIsKeptInItsFileMostXPFirstWithOneLineARider()
    {
        BootToMenu();
        // Two other riders, with 500 and 100 XP, are written to the XP leaderboard file before it
        // is read.
        LeaderBoardItem[] others = { new LeaderBoardItem("ann", "Ann", 500, 0, new[] { 3, 0, 0 }), new LeaderBoardItem("bob", "Bob", 100, 0, new[] { 1, 0, 0 }) };
        File.WriteAllText(Path.Combine(DataPath, "gamedata", "leaderboard_xp.json"), JsonConvert.SerializeObject(others));
        ILeaderBoardManager board = JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace);
        List<LeaderBoardItem> read = null;
        board.onXPUpdated += l => read = l;
        // The first read loads the file, and its result is awaited through onXPUpdated.
        board.ReadXPLeaderboard(false, 10);
        Assert.True(RunUntil(() => read != null));
        // Submissions of 300 and then 700 for the same rider leave one line with 700, ranked first
        // above Ann's 500 and Bob's 100.
        board.SubmitXP("Player", 300, 2);
        board.SubmitXP("Player", 700, 3);
        read = null;
        board.ReadXPLeaderboard(false, 10);
        Assert.True(RunUntil(() => read != null));
        Assert.Equal(new[] { ("Player", 700, 1), ("Ann", 500, 2), ("Bob", 100, 3) }, read.Select(r => (r.user, r.Points, r.rank)));
    }

    [Fact]
    public void TheCreditsStoreBuysWhatTheBankCoversAndRefusesWhatItDoesNot()
    {
        BootToMenu();
        Globals.Profile.EarnCredits(25); // a race's credits
        // The fourth nav button opens the garage; the purchase there is refused with 25 credits,
        // and the store is offered instead.
        Run("click NavButton(Clone)#4", "seconds 3", "click " + List + "type_0_variation_1/Buy/BuyButton", "seconds 2");
        Assert.Equal(25, Globals.Profile.raceHistory.credits);
        Assert.Contains("Popup(Clone)/Text [Text] \"Buy more credits in the store?\"", Screen);
        Run("click Popup(Clone)/OK", "seconds 1");
        Run("click Store(Clone)/Options/Offer(Clone)/Buy", "click Popup(Clone)/OK", "seconds 1", "click Store(Clone)/Close");
        Assert.Equal(25, Globals.Profile.raceHistory.credits); // the platform's store answers unpaid

        Run("click MainPanel/Tabs/Tab(Clone)#2", "seconds 1", "click " + List + "type_1_variation_1/Buy/BuyButton", "seconds 2");
        // This variation costs 10: the 25 credits become 15, and 1010001 is marked as purchased.
        Assert.Equal(15, Globals.Profile.raceHistory.credits);
        Assert.True(Globals.Profile.HasBeenPurchased(1010001));
        Assert.Contains("MainPanel/Bank [Text] \"1,500\"", Screen);
        Assert.DoesNotContain("type_1_variation_1/Buy", Screen);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ClearingTheProfileWantsFireAndEnergyHeldTogetherThenEmptiesItAndQuits()
    {
        BootToMenu();
        Globals.Profile.EarnCredits(40);
        Run("click NavButton(Clone)#5", "seconds 1", "click Profile/Overview/Clear", "click Popup(Clone)/OK", "seconds 1");
        // The left index trigger alone, and then the hand trigger alone with the index released,
        // leave the credits untouched.
        Run("down LIndexTrigger", "seconds 2", "up LIndexTrigger", "down LHandTrigger", "seconds 2");
        Assert.Equal(40, Globals.Profile.raceHistory.credits);
        // With the hand trigger still down, holding the index trigger as well for four seconds
        // clears the profile.
        Run("down LIndexTrigger", "seconds 4", "up LIndexTrigger", "up LHandTrigger");
        Assert.Equal(0, Globals.Profile.raceHistory.credits);
        Assert.Contains("\"The profile is cleared: the game restarts\"", Screen);
        Run("click Popup(Clone)/OK", "seconds 1");
        Assert.True(EngineHost.QuitRequested);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AProfileFoundEmptyIsRestoredFromTheSavePointThePlayerPicksAndCancelLeavesThemAsTheyWere()
    {
        BootToMenu();
        Globals.Profile.EarnCredits(40);
        Globals.Profile.raceHistory.xp = 300;
        string savePoints = Path.Combine(DataPath, "SavePoints");
        Assert.False(Directory.Exists(savePoints)); // the new profile, never played, was saved without one
        Run("click ExitGame/Exit"); // the profile is saved as the exit is asked
        Assert.True(RunUntil(() => Directory.Exists(savePoints) && Directory.GetFiles(savePoints).Length == 1));
        string today = Directory.GetFiles(savePoints).Single();
        string saved = File.ReadAllText(today);
        void Reboot() // the profile's own copies are lost
        {
            // Deleting tmp.bck and the cloudsave folder leaves the save point as the only copy, so
            // the boot finds the profile empty.
            File.Delete(Path.Combine(DataPath, "tmp.bck"));
            Directory.Delete(Path.Combine(DataPath, "cloudsave"), true);
            EngineHost.Reset();
            Boot.Start(DataPath);
            Run("seconds 3");
        }

        Reboot();
        // Cancel takes the popup's confirmation, and the boot then goes on to the menu with a new
        // profile.
        Run("click SavePoints(Clone)/Cancel", "click Popup(Clone)/OK", "seconds 10");
        Assert.Equal("main.selectmode", RaceTests.UiState);
        Assert.Equal(0, Globals.Profile.raceHistory.xp); // a new profile, saved without touching today's save point
        // The new profile's save leaves the save point file's text unchanged.
        Assert.Equal(saved, File.ReadAllText(today));

        // Renamed as an earlier day's file, the save point is listed at the next boot, where it
        // can be picked.
        File.Move(today, Path.Combine(savePoints, "2025-01-01.sav")); // the day's save point becomes an earlier day's
        Reboot();
        // The renamed save point is listed under its new name and already toggled on.
        Assert.Contains("SavePoints(Clone)/List/SavePoint(Clone) [Toggle] on \"2025-01-01\"", Screen);
        Run("click SavePoint(Clone)", "click SavePoints(Clone)/Load", "seconds 10");
        Assert.Equal("main.selectmode", RaceTests.UiState);
        // The restored profile has the credits and XP that were set before the exit.
        Assert.Equal((40, 300), (Globals.Profile.raceHistory.credits, Globals.Profile.raceHistory.xp));
        Assert.Empty(EngineHost.Errors);
    }
}
