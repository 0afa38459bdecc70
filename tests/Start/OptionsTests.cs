/*
 * Checks the options page and what it drives, from the start's boot and its input events. Settings
 * and the chosen language survive Restart, which resets the engine and boots the same data folder.
 * The music slider sets its FMOD bus, the engine sound's Speed parameter follows the bike, the hud
 * toggle hides the race dashboard, and a weapon's haptics reach both controllers and the vest
 * until the gamepad mode stops the rumble.
 */
using Bhaptics.SDK2;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;
using VRacerStart;
using Xunit;

/// <summary>
/// The options page and what it drives, from the start's boot and its input events.
/// </summary>
public class OptionsTests : GameTest
{
    void BootToMenu()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
    }

    /// <summary>
    /// The sixth nav button opens the options page from the main menu.
    /// </summary>
    void OpenOptions() => Program.Run("click NavButton(Clone)#6");

    /// <summary>The next session: the last one quits, the same data folder boots again.</summary>
    void Restart()
    {
        EngineHost.Reset();
        BootToMenu();
    }

    [Fact]
    public void SettingsChosenOnThePageAreKeptAcrossARestart()
    {
        BootToMenu();
        OpenOptions();
        Program.Run("click Options/Display/Toggles/showmph");
        Program.Run("click Options/Comfort/Modes/Leaning");
        // At 0.8 the page later shows the "Low comfort" warning, while 0.3 shows "Medium comfort".
        Program.Run("slide Options/Comfort/LeaningAmount 0.8");
        Program.Run("click Options/Controls/Modes/Handlebar");
        Program.Run("click Options/Back");
        // Back returns to the main menu's select-mode state.
        Assert.Equal("main.selectmode", StateManager.Instance.GetStateMachine("ui").CurrentStateFullId);

        Restart();
        OpenOptions();
        string screen = EngineHost.Screen();
        Assert.Contains("Options/Display/Toggles/showmph [Toggle] on", screen);
        Assert.Contains("Options/Comfort/LeaningAmount [Slider] 0.8", screen);
        Assert.Contains("Options/Comfort/Warning/Label [Text] \"Low comfort\"", screen);
        // The Handlebar choice is kept as the default input's mode 1.
        Assert.Equal(1, InputController.Instance.DefaultInput.mode);
        // left and opened again, the page's warning still follows the amount
        Program.Run("click Options/Back");
        OpenOptions();
        Program.Run("slide Options/Comfort/LeaningAmount 0.3");
        Assert.Contains("Options/Comfort/Warning/Label [Text] \"Medium comfort\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ALanguageSwitchRelabelsThePagesAtOnceAndIsKeptUnlessEnglishIsForced()
    {
        BootToMenu();
        Program.Run("language french"); // the profile keeps it
        Assert.Contains("[Button] \"Carrière\"", EngineHost.Screen());

        Restart();
        Assert.Contains("[Button] \"Carrière\"", EngineHost.Screen());
        OpenOptions();
        Program.Run("click Options/Display/Toggles/forceenglish");
        // The labels switch back to English within a frame, while the page also asks for a
        // restart.
        Program.Run("frames 1");
        Assert.Contains("[Button] \"Career\"", EngineHost.Screen());
        Assert.Contains("Options/Display/Restart [Text] \"Restart the game to apply\"", EngineHost.Screen());
    }

    [Fact]
    public void TheMusicVolumeIsSetOnItsBus()
    {
        BootToMenu();
        OpenOptions();

        Program.Run("slide Options/Sound/Music 0.3");

        FMODUnity.RuntimeManager.GetBus("bus:/Master/Music").getVolume(out float volume);
        // Exact equality: the slider's value reaches the bus unchanged.
        Assert.Equal(0.3f, volume);
    }

    [Fact]
    public void TheEngineSoundFollowsTheBikesSpeed()
    {
        BootToMenu();
        RaceTests.Play(2, 1); // a quick race: the engine starts at the start line
        // The mouse button is held from before the countdown, which lets the bike's speed rise
        // over the two samples below.
        Program.Run("mouse 0.5 1");
        Program.Run("down mouse");
        Program.Run("seconds 5"); // the countdown
        FMODUnity.StudioEventEmitter engine = Globals.MainBike.EngineSound.engine;
        float[] speeds = new float[2];
        for (int i = 0; i < 2; i++)
        {
            Program.Run("seconds 1");
            Assert.True(engine.IsPlaying());
            engine.EventInstance.getParameterByName("Speed", out speeds[i]);
            // After each second, the Speed parameter must equal the gears' normalized speed times
            // 100, to three decimals.
            Assert.Equal(Globals.MainBike.Gears.NormalizedSpeed * 100f, speeds[i], 3);
        }
        // Both samples must be positive and the second larger, so the parameter follows the speed
        // rather than staying at one value.
        Assert.True(speeds[1] > speeds[0] && speeds[0] > 0);
    }

    [Fact]
    public void WithTheHUDOffARaceShowsNoDashboard()
    {
        BootToMenu();
        OpenOptions();
        Program.Run("click Options/Display/Toggles/hud");
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
        RaceTests.Play(2, 1);
        Program.Run("seconds 6");

        // The "racing" state shows the countdown is over, so the missing dashboard is not just the
        // start screen.
        Assert.Equal("racing", RaceTests.GameState);
        Assert.DoesNotContain("Dashboard", EngineHost.Screen());
    }

    [Fact]
    public void FiringAWeaponPlaysOnTheControllersAndTheVestAndTheGamepadModeStopsTheRumble()
    {
        Boot.Start(DataPath);
        // The haptics type is set before the boot's seconds run, so the boot sets up Oculus
        // controllers.
        Haptics.Instance.type = Haptics.Type.Oculus; // a Quest's controllers
        Program.Run("seconds 12");
        Haptics.Instance.Enable(1, true); // as the race does

        PickupManager.Instance.CollectPickup(Globals.MainBike, Pickup.Missile, null);
        PickupManager.Instance.UseWeapon(Globals.MainBike);
        Haptics.Instance.SetContinuous(true, 10); // the engine's rumble, as the bike sets it each frame
        Program.Run("frames 1");
        // Within one frame, both controller channels played and the vest received the missile
        // event.
        Assert.True(OVRHaptics.RightChannel.PlayedCount > 0);
        Assert.True(OVRHaptics.LeftChannel.PlayedCount > 0);
        Assert.Contains("MissileLaunched", BhapticsLibrary.PlayedEventIds);

        OpenOptions();
        Program.Run("click Options/Controls/Modes/Gamepad");
        Program.Run("click Options/Back"); // the mode is applied as the page closes
        Haptics.Instance.SetContinuous(true, 10);
        // The count is taken after the rumble is requested again, so the next two frames must add
        // nothing to the left channel.
        int played = OVRHaptics.LeftChannel.PlayedCount;
        Program.Run("frames 2");
        Assert.Equal(played, OVRHaptics.LeftChannel.PlayedCount);
    }
}
