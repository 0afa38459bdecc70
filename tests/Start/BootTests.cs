/*
 * Boots the game from DataPath through Boot.Start and drives it only with Program.Run input
 * events, then checks the ui state machine's state, the labelled screen and the engine's error
 * list. One test boots twice on the same folder to show that the profile saved to the cloudsave
 * folder is loaded again.
 */
using System;
using System.IO;
using System.Linq;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;
using VRacerStart;
using Xunit;

/// <summary>
/// The game booted as start/ boots it, driven by the start's own input events.
/// </summary>
public class BootTests : GameTest
{
    /// <summary>
    /// Full id of the current state of the "ui" state machine, such as "main.selectmode".
    /// </summary>
    static string UiState => StateManager.Instance.GetStateMachine("ui").CurrentStateFullId;

    void BootToMenu()
    {
        Boot.Start(DataPath);
        // Twelve seconds of game time let the boot reach the main menu before any check.
        Program.Run("seconds 12");
    }

    [Fact]
    public void TheGameBootsToTheMainMenuWithItsButtonsLabelled()
    {
        BootToMenu();

        Assert.Equal("main.selectmode", UiState);
        Assert.Contains("[Button] \"Quick race\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheProfileMadeOnTheFirstBootIsLoadedOnTheNext()
    {
        BootToMenu();
        // Single() also asserts that the first boot wrote exactly one cloud save file.
        string cloud = Directory.GetFiles(Path.Combine(DataPath, "cloudsave")).Single();
        DateTime saved = File.GetLastWriteTimeUtc(cloud);
        Globals.Profile.EarnCredits(7);
        Globals.Profile.Save(true);
        // The save is awaited by the file's write time moving past the one left by the first boot.
        Assert.True(RunUntil(() => File.GetLastWriteTimeUtc(cloud) > saved));

        // Reset ends the session, and the same data folder is then booted again.
        EngineHost.Reset();
        BootToMenu();

        Assert.Equal("Player", Globals.Profile.name);
        Assert.Equal(7, Globals.Profile.raceHistory.credits);
    }

    [Fact]
    public void ClicksAndButtonPressesReachTheGame()
    {
        BootToMenu();
        int presses = 0;
        VRInput.GetTrigger(VRInput.Button.Start).OnPress += () => presses++;

        Program.Run("press Start");
        Program.Run("click UI/States/MainPanel/List/NavButton(Clone)#2");

        Assert.Equal(1, presses);
        Assert.Equal("main.selectmode.quickrace", UiState);
    }
}
