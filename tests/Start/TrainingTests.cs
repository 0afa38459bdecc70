/*
 * Integration tests that open training from a fresh profile's menu, step through its lessons, ride
 * its race and then check the saved profile and the menu. Step reads the current state of the
 * "training" state machine, and LessonsToTheRace records every state it passes, so a test can
 * compare the exact path. In VR the lean lessons advance on head position instead of Next, and the
 * calibration completes when the box is grabbed and released. The last test covers the livery
 * editor's training videos: their subtitles follow the language, and the music volume is muted,
 * then restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meltetor.StateMachines;
using UnityEngine;
using VRacerStart;
using Xunit;

/// <summary>
/// Training from the main menu (a beginner's): its lessons, its race on the training bike, and
/// what marks it done.
/// </summary>
public class TrainingTests : GameTest
{
    /// <summary>
    /// The id of the training state machine's current state, or "none" once training has ended.
    /// </summary>
    static string Step => StateManager.Instance.GetStateMachine("training").CurrentStateId;

    /// <summary>Boots to the menu and opens training (the menu's third button for a beginner).</summary>
    void BootToTraining(bool vr = false)
    {
        Boot.Start(DataPath, vr);
        Program.Run("seconds 12");
        Program.Run("click NavButton(Clone)#3");
        Program.Run("seconds 2");
    }

    /// <summary>Steps through the lessons with Next to the race, to its start (the calibration's Next shows after five seconds).</summary>
    static List<string> LessonsToTheRace()
    {
        // The list starts with the state before the first click, so the whole path is recorded.
        List<string> steps = new List<string> { Step };
        // Clicks stop at "calibrate" or after 30 tries, so a state that never advances ends the
        // loop instead of hanging the test.
        for (int i = 0; i < 30 && Step != "calibrate"; i++)
        {
            Program.Run("click Training/Next"); // gone once the race loads
            for (int f = 0; f < 60; f++) // each step, however briefly the race's loading shows it
            {
                Program.Run("frames 1");
                // Stepping one frame at a time catches states that last only a few frames while
                // the race loads. Each state is added once, when it first appears.
                if (Step != steps[steps.Count - 1]) steps.Add(Step);
            }
        }
        Program.Run("seconds 12");
        // The calibration's Next is in the race's training window. The twelve seconds are long
        // enough for it to appear.
        Program.Run("click TrainingWindow(Clone)/Next");
        steps.Add(Step);
        Program.Run("seconds 6");
        return steps;
    }

    [Fact]
    public void ATrainingRunsFromItsLessonsToTheEndOfItsRaceThenTheMenuOffersTimeTrial()
    {
        BootToTraining();
        Assert.Equal(new[] { "leaning", "grid0movelefttry", "grid0moverighttry", "headwrong", "readytorace", "beginrace", "calibrate", "race" }, LessonsToTheRace());
        Assert.Equal(GameType.Training, Globals.GameType);
        // The ride goes on until the UI leaves the race state. seen holds the texts shown on the
        // way, which must include the second lap.
        List<string> seen = RaceTests.Ride(() => RaceTests.UiState != "none");
        Assert.Contains(seen, s => s.StartsWith("Lap 2/2"));
        Program.Run("seconds 3");

        Assert.Equal("main.selectmode", RaceTests.UiState);
        Assert.Equal("none", Step);
        Assert.Equal(10, Globals.Profile.raceHistory.xp); // as the training page sets a beginner's
        // The profile's single cloud save file. Its write time is taken so the save that the exit
        // triggers can be detected.
        string cloud = Directory.GetFiles(Path.Combine(DataPath, "cloudsave")).Single();
        DateTime written = File.GetLastWriteTimeUtc(cloud);
        Program.Run("click ExitGame/Exit"); // the profile is saved as the exit is asked
        Assert.True(RunUntil(() => File.GetLastWriteTimeUtc(cloud) > written));
        // A second boot from the same data folder. Training is now marked done, so the third menu
        // button offers Time trial instead.
        EngineHost.Reset();
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        Assert.Contains("NavButton(Clone)#3 [Button] \"Time trial\"", EngineHost.Screen());
        Assert.DoesNotContain("\"Training\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ATrainingLeftHalfwayIsNotDoneAndStartsAgainFromItsFirstLesson()
    {
        BootToTraining();
        LessonsToTheRace();
        Program.Run("key Escape");
        Program.Run("click PauseWindow/Quit");
        Program.Run("seconds 10");

        // Quitting mid-race goes back to the training page with the machine reset to its first
        // lesson, and no XP is given.
        Assert.Equal("main.selectmode.training", RaceTests.UiState);
        Assert.Equal("leaning", Step);
        Assert.Equal(0, Globals.Profile.raceHistory.xp);
        Program.Run("click Training/Back");
        Program.Run("seconds 2");
        // Leaving the training page ends the state machine.
        Assert.Equal("none", Step);
        Assert.Contains("NavButton(Clone)#3 [Button] \"Training\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void WithTheHeadsetOnALeaningLessonWaitsForTheHeadToLeanTheWayItAsks()
    {
        BootToTraining(vr: true);
        // The head is centred first, so the lean lessons start from a neutral pose.
        Program.Run("head 0 0 0");
        Program.Run("click Training/Next");
        Assert.Equal("grid0movelefttry", Step);
        Assert.DoesNotContain("Training/Next", EngineHost.Screen()); // in VR the head answers
        // A lean to the right does not answer a lesson that asks for a lean to the left, so the
        // step stays put.
        Program.Run("head 0.3 0 0"); // right: not what is asked
        Assert.Equal("grid0movelefttry", Step);
        Program.Run("head -0.3 0 0");
        Assert.Equal("grid0moverighttry", Step);
        Program.Run("head 0.3 0 0");
        Assert.Equal("headwrong", Step);
    }

    [Fact]
    public void WithTheHeadsetOnTheCalibrationIsDoneByGrabbingTheBoxWhichMovesTheView()
    {
        BootToTraining(vr: true);
        // These commands answer the first lessons by head position, mirroring the previous test.
        foreach (string e in new[] { "head 0 0 0", "click Training/Next", "head -0.3 0 0", "head 0.3 0 0", "head 0 0 0" })
        {
            Program.Run(e);
        }
        for (int i = 0; i < 10 && Step != "calibrate"; i++)
        {
            Program.Run("click Training/Next");
            Program.Run("seconds 3");
        }
        // The grab is only tried once the race has reached the start line.
        Assert.True(RunUntil(() => RaceTests.GameState == "startline"));
        Vector3 view = Globals.Camera.transform.position;
        Program.Run("hand R 0 0 0.2"); // at the box
        Program.Run("down RHandTrigger");
        Program.Run("hand R 0 -0.1 0.2"); // pulls the world down: the view rises
        Program.Run("frames 1");
        // The hand is moved down by 0.1 while gripping, and the camera rises by the same 0.1.
        Assert.Equal(0.1f, Globals.Camera.transform.position.y - view.y, 3);
        Program.Run("up RHandTrigger");
        // Releasing the grip ends the calibration and starts the race step.
        Assert.Equal("race", Step);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheLiveryEditorsTrainingVideosShowTheirSubtitlesInThePlayersLanguageAndHoldTheMusic()
    {
        Boot.Start(DataPath);
        foreach (string e in new[] { "seconds 12", "click UI/States/MainPanel/List/NavButton(Clone)#4", "seconds 3", "click UI/States/Garage/Selection/Paint", "seconds 3",
            "click NewLivery(Clone)/Buy/BuyButton", "seconds 3", "click livery_1/Edit", "seconds 3" })
        {
            Program.Run(e);
        }
        // The music volume before the video. The video mutes it, and exiting must restore exactly
        // this value.
        float music = LocalSettingsManager.Instance.Settings.music.Value;
        Program.Run("click Editor/DecalEditor/Video");
        Program.Run("seconds 1");
        Assert.Contains("TrainingVideo(Clone)/Subtitles [Text] \"Pick a colour, then a part of the bike\"", EngineHost.Screen());
        Assert.Equal(0, LocalSettingsManager.Instance.Settings.music.Value);
        Program.Run("seconds 5");
        Assert.Contains("Subtitles [Text] \"Aim the spray gun and pull the trigger to paint\"", EngineHost.Screen());
        // The language is switched in the middle of the video. The next subtitle is shown in
        // French.
        Program.Run("language french");
        Program.Run("click TrainingVideo(Clone)/Next");
        Program.Run("seconds 1");
        Assert.Contains("Subtitles [Text] \"Choisissez un décalque dans la bibliothèque, puis placez-le sur la moto\"", EngineHost.Screen());
        Program.Run("click TrainingVideo(Clone)/Exit");
        Program.Run("seconds 1");
        Assert.DoesNotContain("TrainingVideo", EngineHost.Screen());
        Assert.Equal(music, LocalSettingsManager.Instance.Settings.music.Value);
        Assert.Empty(EngineHost.Errors);
    }
}
