using System.Text.RegularExpressions;
using Meltetor;
using Photon.Pun;
using UnityEngine;
using VRacerStart;
using Xunit;

/// <summary>
/// Multiplayer on the in-process Photon stand-in: the multiplayer page's rooms and invite codes,
/// the room page, the room's race.
/// </summary>
public class MultiplayerTests : GameTest
{
    /// <summary>Boots and opens the multiplayer page as a player of the multiplayer's rank (its button shows once Photon is connected).</summary>
    void BootToMultiplayer()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        Globals.Profile.raceHistory.xp = Globals.Settings.ProgressionToUse.GetXPForRank(3); // the multiplayer's rank
        Program.Run("click NavButton(Clone)#6"); // the options, then back: the menu shows the player's modes
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
        Program.Run("click NavButton(Clone)#4");
        Program.Run("seconds 1");
    }

    [Fact]
    public void APublicRoomIsCreatedAndItsPageShowsThePlayerAndTheRoomsSettings()
    {
        BootToMultiplayer();
        Program.Run("click Multiplayer/Create/Private");
        string code = Regex.Match(EngineHost.Screen(), "Multiplayer/Create/Code/Value \\[Text\\] \"(\\d{6})\"").Groups[1].Value;
        Assert.NotEqual("", code); // a private room's invite code
        Program.Run("click Multiplayer/Create/Private");
        Program.Run("click Multiplayer/Create/CreateRoom");
        Program.Run("seconds 2");
        Assert.Equal("join", JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").CurrentStateId);
        Assert.True(PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.IsVisible);
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
        string page = EngineHost.Screen();
        Assert.Contains("Room/Players/List/Player(Clone)/Name [Text] \"Player\"", page);
        Assert.Contains("Room/Settings/InviteCode [Text] \"Invite code:" + code + "\"", page);
        Assert.Contains("Room/Settings/Rules/Weapons [Toggle] on", page);
        Assert.Contains("Room/Settings/Start [Button]", page); // the room's master starts its race
        Assert.Equal("Lobby", PhotonNetwork.CurrentRoom.CustomProperties["State"]);
    }

    [Fact]
    public void JoiningWithAnInviteCodeNoRoomHasIsRefusedWithItsMessage()
    {
        BootToMultiplayer();
        Program.Run("click Multiplayer/EnterCode");
        for (int i = 0; i < 6; i++)
            Program.Run("click Multiplayer/JoinCode/Digits/Digit(Clone)#4");
        Program.Run("click Multiplayer/JoinCode/Join");
        Program.Run("seconds 1");
        Assert.Contains("\"No room has this code\"", EngineHost.Screen());
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("multiplayer", JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").CurrentStateId);
    }

    [Fact]
    public void ARoomsRaceWithBotsIsReadiedStartedRiddenAndEndsBackInTheRoomWithThePoints()
    {
        BootToMultiplayer();
        Program.Run("click Multiplayer/Create/CreateRoom");
        Program.Run("seconds 2");
        Program.Run("click Room/Settings/Options");
        Program.Run("click Room/Settings/Rules/Bots"); // bots fill the room to six riders
        Program.Run("click Room/Settings/Start");
        Program.Run("seconds 8");
        Assert.Equal("startline", RaceTests.GameState);
        Assert.Contains("StartWindow(Clone)/Players/List/Rider(Clone)#6/Name", EngineHost.Screen());
        Assert.DoesNotContain("StartWindow(Clone)/Start [Button]", EngineHost.Screen()); // not before the player is ready
        Program.Run("click StartWindow(Clone)/Ready");
        Program.Run("click StartWindow(Clone)/Start");
        Program.Run("seconds 6");
        Assert.Equal("racing", RaceTests.GameState);
        Assert.Equal("Race", PhotonNetwork.CurrentRoom.CustomProperties["State"]);
        bool arrived = false;
        RaceTests.Ride(() => arrived |= RaceTests.GameState == "endofrace");
        Assert.True(arrived);
        Program.Run("seconds 1"); // the arrival reaches the room
        Assert.Matches("EndWindow\\(Clone\\)/Arrivals/List/Rider\\(Clone\\)(#\\d)?/Name \\[Text\\] \"Player\"", EngineHost.Screen());
        int place = JMonoSingleton<MultiGameStateController>.Instance.Arrived.FindIndex(a => !a.Item1.bot);
        Program.Run("click EndWindow(Clone)/Continue");
        Program.Run("seconds 3");
        Assert.Equal("join", RaceTests.UiState);
        Assert.Equal("ui", RaceTests.GameState);
        Assert.Equal("Lobby", PhotonNetwork.CurrentRoom.CustomProperties["State"]);
        Assert.Equal(PhotonRoomManager.MAXPLAYERCOUNT - place, JMonoSingleton<MultiGameStateController>.Instance.GetScoreForUser(Globals.photon.Players[0].AuthId)); // the points of the player's place
        Assert.Empty(EngineHost.Errors);
    }
}
