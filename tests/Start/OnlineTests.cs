using System.IO;
using System.Linq;
using Meltetor;
using UnityEngine;
using VRacer.Leaderboard;
using VRacer.Server;
using VRacerStart;
using Xunit;

/// <summary>
/// The start on an online server type: its node server (Cloud Code's, or socket.io's) and the
/// online services' stand-ins on this machine.
/// </summary>
public class OnlineTests : GameTest
{
    void BootToMenu(bool socketIO = false)
    {
        Boot.Start(DataPath, false, ServerType.QuestPC, socketIO);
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
        RaceTests.Play(3);
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.results");
        Program.Run("seconds 2");
        float time = JMonoSingleton<TimeManager>.Instance.FinalTime;
        RaceTests.ThroughThePodium();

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
}
