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
        Program.Run("slide Options/Comfort/LeaningAmount 0.8");
        Program.Run("click Options/Controls/Modes/Handlebar");
        Program.Run("click Options/Back");
        Assert.Equal("main.selectmode", StateManager.Instance.GetStateMachine("ui").CurrentStateFullId);

        Restart();
        OpenOptions();
        string screen = EngineHost.Screen();
        Assert.Contains("Options/Display/Toggles/showmph [Toggle] on", screen);
        Assert.Contains("Options/Comfort/LeaningAmount [Slider] 0.8", screen);
        Assert.Contains("Options/Comfort/Warning/Label [Text] \"Low comfort\"", screen);
        Assert.Equal(1, InputController.Instance.DefaultInput.mode);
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
        Assert.Equal(0.3f, volume);
    }

    [Fact]
    public void TheEngineSoundFollowsTheBikesSpeed()
    {
        BootToMenu();
        Gears gears = Globals.MainBike.Gears;
        gears.gearSettings.GearSettings = new[] { new GearData { ratio = 3f }, new GearData { ratio = 1f } };
        gears.enabled = false;
        gears.enabled = true; // the engine starts
        gears.CurrentSpeed = 100f;

        Program.Run("seconds 1");

        FMODUnity.StudioEventEmitter engine = Globals.MainBike.EngineSound.engine;
        Assert.True(engine.IsPlaying());
        engine.EventInstance.getParameterByName("Speed", out float speed);
        Assert.Equal(gears.NormalizedSpeed * 100f, speed, 3);
    }

    [Fact]
    public void FiringAWeaponPlaysOnTheControllersAndTheVestAndTheGamepadModeStopsTheRumble()
    {
        Boot.Start(DataPath);
        Haptics.Instance.type = Haptics.Type.Oculus; // a Quest's controllers
        Program.Run("seconds 12");
        Haptics.Instance.Enable(1, true); // as the race does

        PickupManager.Instance.CollectPickup(Globals.MainBike, Pickup.Missile, null);
        PickupManager.Instance.UseWeapon(Globals.MainBike);
        Haptics.Instance.SetContinuous(true, 10); // the engine's rumble, as the bike sets it each frame
        Program.Run("frames 1");
        Assert.True(OVRHaptics.RightChannel.PlayedCount > 0);
        Assert.True(OVRHaptics.LeftChannel.PlayedCount > 0);
        Assert.Contains("MissileLaunched", BhapticsLibrary.PlayedEventIds);

        OpenOptions();
        Program.Run("click Options/Controls/Modes/Gamepad");
        Program.Run("click Options/Back"); // the mode is applied as the page closes
        Haptics.Instance.SetContinuous(true, 10);
        int played = OVRHaptics.LeftChannel.PlayedCount;
        Program.Run("frames 2");
        Assert.Equal(played, OVRHaptics.LeftChannel.PlayedCount);
    }
}
