using System;
using System.IO;
using System.Linq;
using Meltetor;
using UnityEngine;
using VRacer.Leaderboard;
using VRacer.Server;
using VRacer.UI.View;
using VRacerStart;
using Xunit;

/// <summary>
/// The start on an online server type: its node server (Cloud Code's, or socket.io's) and the
/// online services' stand-ins on this machine.
/// </summary>
public class OnlineTests : GameTest, IDisposable
{
    SocketIOStandIn _server;

    void IDisposable.Dispose()
    {
        _server?.Dispose();
        Dispose();
    }

    /// <summary>Boots on the PC server type and goes to the menu, where the player may ride the time trial; with socketIO, and serve, the socket.io server's stand-in answers; with debugKeys, D, E and B are held.</summary>
    void BootToMenu(bool socketIO = false, bool serve = false, bool debugKeys = false)
    {
        Boot.Start(DataPath, false, ServerType.QuestPC, socketIO);
        _server = serve ? new SocketIOStandIn(Globals.Settings.socketIOPort, DataPath) : null;
        foreach (string key in debugKeys ? new[] { "D", "E", "B" } : new string[0])
        {
            Program.Run("down " + key);
        }
        Program.Run("seconds 12");
        Globals.Profile.raceHistory.xp = Globals.Settings.ProgressionToUse.GetXPForRank(1); // the time trial's rank
        Program.Run("click NavButton(Clone)#6");
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
    }

    [Fact]
    public void ATimeTrialPostsItsTimeOnlineAndAnotherPlayerReadsItAndRacesItsGhost()
    {
        BootToMenu();
        string first = JServices.Get<INodeServer>().UserId;
        Assert.True(JServices.Get<INodeServer>() is NodeServerManager2 && JServices.Get<INodeServer>().Connected);
        foreach (string e in new[] { "click NavButton(Clone)#2", "seconds 1", "click NavButton(Clone)#1", "seconds 1", "click Back/Back", "click Back/Back", "click NavButton(Clone)#3", "seconds 1" })
        {
            Program.Run(e); // the time trial's page, after another mode's
        }
        string key = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoardTrackId;
        RaceTests.Play();
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.results");
        Program.Run("seconds 2");
        float time = JMonoSingleton<TimeManager>.Instance.FinalTime;
        Assert.Equal(key, JMonoSingleton<LeaderBoardService>.Instance.LeaderBoardTrackId); // the board the page read is the one posted to
        Assert.Contains("{\"name\":\"race\",\"parameters\":{\"track\":\"1\",\"mode\":\"TimeTrial\"", File.ReadAllText(Path.Combine(DataPath, "analytics.log")));
        RaceTests.ThroughThePodium();
        Program.Run("click ReplayStep/Menu");
        Program.Run("seconds 8");
        Program.Run("click Back/Back"); // from the time trial page to the menu
        Program.Run("click NavButton(Clone)#6"); // the profile: the riders by mileage, as posted with the player's data after the race
        Program.Run("click Overview/Mileage");
        Program.Run("seconds 1");
        Assert.Contains("StatLeaderboard/Entries/Entry(Clone)/Rider [Text] \"test\"", EngineHost.Screen());
        Assert.Contains("StatLeaderboard/Entries/Entry(Clone)/Time [Text] \"" + (int)(Globals.Profile.allTimeAchievements.mileage / 1000) + "\"", EngineHost.Screen());

        // another player: a new sign-in, no local copy of the profile or save points
        EngineHost.Reset();
        File.Delete(Path.Combine(DataPath, "unity_services_auth.json"));
        File.Delete(Path.Combine(DataPath, "tmp.bck"));
        Directory.Delete(Path.Combine(DataPath, "SavePoints"), true);
        BootToMenu();
        Assert.NotEqual(first, JServices.Get<INodeServer>().UserId);
        Program.Run("click NavButton(Clone)#3");
        Program.Run("seconds 2");
        string page = EngineHost.Screen();
        RaceTests.Play();
        ILeaderBoardManager board = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard;
        LeaderBoardItem posted = board.LastReadHighScore.Single();
        Assert.Equal(first, posted.id);
        Assert.Equal(time, posted.Time, 2);
        Assert.Equal(2, JMonoSingleton<OpponentManager>.Instance.RaceOpponents.Count); // the player and the ghost
        Assert.Contains("Entry(Clone)/PlayerRank/Rank", page);
    }

    [Fact]
    public void WithNoSocketIOServerListeningTheGamePlaysOffline()
    {
        BootToMenu(socketIO: true);
        Assert.True(JServices.Get<INodeServer>() is NodeServerManager);
        Assert.Equal(ServerManager.OnlineState.Offline, JMonoSingleton<ServerManager>.Instance.ConnectionState);
        Assert.Contains(EngineHost.Errors, e => e.Contains("Server connection failed"));
        ILeaderBoardManager board = JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace);
        Assert.False(board.SubmitScore("1_3_0", "test", 50, LeaderboardMode.Time, null));
    }

    [Fact]
    public void ATrackPublishedOnTheSocketIOServerIsListedOnTheCustomTracksPageAndRated()
    {
        BootToMenu(socketIO: true, serve: true);
        Assert.Contains("NavButton(Clone)#10 [Button] \"Custom tracks\" (disabled)", EngineHost.Screen()); // coming soon
        Program.Run("click NavButton(Clone)#8");
        Program.Run("seconds 1");
        for (int i = 0; i < 2; i++) // two tracks
        {
            Program.Run("click TrackList/New");
            Program.Run("click TrackList/Edit");
            Program.Run("seconds 2");
            Program.Run("click Tabs/Publish");
            Program.Run("click PublishPanel/Publish");
            Program.Run("seconds 1");
            Assert.Contains("Popup(Clone)/Text [Text] \"Your track is published\"", EngineHost.Screen());
            Program.Run("click Popup(Clone)/OK");
            Program.Run("click Exit");
            Program.Run("seconds 1");
        }

        // a new boot, with the debug keys held: the custom tracks' page opens
        EngineHost.Reset();
        _server.Dispose();
        BootToMenu(socketIO: true, serve: true, debugKeys: true);
        Program.Run("click NavButton(Clone)#10"); // the custom tracks
        foreach (string tab in new[] { "#4", "#2" }) // My Tracks, New Tracks
        {
            Program.Run("click Tabs/Tab(Clone)" + tab);
            Program.Run("seconds 1");
            Assert.Contains("/Name [InputField] \"Track_1\"", EngineHost.Screen());
        }
        UICustomTrackSelector page = UnityEngine.Object.FindObjectOfType<UICustomTrackSelector>();
        Assert.Equal("CustomTrackPreview", page.trackRoot.GetChild(0).name); // the list's track is chosen and previewed
        // the second track chosen, then another tab: the track shown on is the one chosen, which the stars rate
        Program.Run("click CustomTrack(Clone)#2");
        Program.Run("click Tabs/Tab(Clone)#4");
        Program.Run("seconds 1");
        string shown = UnityEngine.Object.FindObjectsOfType<UICustomTrackItem>().Single(t => t.VRButton.isOn).nameInput.text;
        Program.Run("click RateThisTrack/Stars/Star3");
        Program.Run("click CustomTracks/Back"); // the rating is posted as the page closes
        Program.Run("seconds 1");
        Program.Run("click NavButton(Clone)#10");
        Program.Run("click Tabs/Tab(Clone)#3"); // By Rating
        Program.Run("seconds 1");
        // the rated track's line, then its stars
        Assert.Matches("(CustomTrack\\(Clone\\)#\\d)/Name \\[InputField\\] \"" + shown + "\".*\n.*\\1/Rating/Stars \\[Bar\\] 0.6", EngineHost.Screen());
    }
}
