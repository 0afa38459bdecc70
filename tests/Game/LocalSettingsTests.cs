/*
 * Tests that LocalSettings persist between sessions. The manager writes the settings when the game
 * quits and reads them when it is made. The stored JSON (a flat string-valued object keyed by
 * field path, as in the test below) is read value by value, so a bad value keeps its default
 * without losing the others. Restart resets the engine but keeps the data folder, so every later
 * Settings() call reads what was stored.
 */
using Meltetor.VR;
using UnityEngine;
using Xunit;

public class LocalSettingsTests : GameTest
{
    static LocalSettings Settings() => Make<LocalSettingsManager>("settings").Settings;

    /// <summary>The next session: same data folder, nothing in memory.</summary>
    void Restart() => EngineHost.Reset(DataPath);

    [Fact]
    public void OptionsSelectionAndLiveriesAreKeptAndReadBackByANewManager()
    {
        LocalSettings s = Settings();
        s.music.Value = 0.35f;
        s.showMphOnDashboard.Value = true;
        s.hud.Value = false;
        s.freeRaceAiCount.Value = 7;
        s.graphics.shadows.Value = 5;
        s.inputSettings.mode = 2;
        s.inputSettings.fireButton = VRInput.Button.RHandTrigger;
        s.inputSettings.twistSensitivity = 1.25f;
        s.inputSettings.ChestInput.CurrentValue = 0.3f; // the lean and handlebar ranges
        s.inputSettings.ControllerInput.CurrentValue = 0.2f;
        s.bikeSelectionProp[1].Value = 2;
        s.SetSelectedLivery(1, 1020042);
        Assert.True(EngineHost.Quit()); // the manager writes the settings back as the game quits

        Restart();
        LocalSettings read = Settings();
        Assert.NotSame(s, read);
        Assert.Equal(0.35f, read.music.Value);
        Assert.False(read.hud.Value);
        Assert.Equal(7, read.freeRaceAiCount.Value);
        // The stored shadow level 5 reads back as a resolution of 4096.
        Assert.Equal(4096, read.graphics.ShadowResolution);
        // Input mode 2 makes IsGamePad true.
        Assert.True(read.IsGamePad);
        Assert.Equal(VRInput.Button.RHandTrigger, read.inputSettings.fireButton);
        Assert.Equal(1.25f, read.inputSettings.twistSensitivity);
        Assert.Equal((0.3f, 0.2f), (read.inputSettings.ChestInput.CurrentValue, read.inputSettings.ControllerInput.CurrentValue));
        Assert.Equal(2, read.GetSelectedVariation(1));
        Assert.Equal(1020042, read.GetSelectedLivery(1));
        // The overload taking a second argument of 0 finds no livery for bike 1, so it returns -1.
        Assert.Equal(-1, read.GetSelectedLivery(1, 0));
        // Because showMphOnDashboard was saved as true, 100 converts to 62.1371, compared here to
        // three decimals.
        Assert.Equal(100f * 0.621371f, read.ConvertSpeed(100f), 3);
    }

    [Fact]
    public void UnreadableOrOutOfRangeValuesKeepTheirDefaults()
    {
        // JSON that cannot be parsed leaves every default in place, such as music at 0.8, and logs
        // an error.
        PlayerPrefs.SetString("LocalSettings", "{not json");
        Assert.Equal(0.8f, Settings().music.Value);
        Assert.Contains(EngineHost.Errors, e => e.Contains("Local settings unreadable"));

        Restart();
        // "loud", -3 and an unknown button name each fail and keep their defaults, while the valid
        // "False" for hud is applied.
        PlayerPrefs.SetString("LocalSettings", "{\"music\":\"loud\",\"hud\":\"False\",\"bikeSelectionProp.0\":\"-3\",\"inputSettings.fireButton\":\"NoSuchButton\"}");
        LocalSettings s = Settings();
        Assert.Equal(0.8f, s.music.Value);
        Assert.False(s.hud.Value);
        Assert.Equal(0, s.GetSelectedVariation(0));
        Assert.Equal(VRInput.Button.LIndexTrigger, s.inputSettings.fireButton);
    }

    [Fact]
    public void ClearAndTheOwnershipCheckPutTheSelectionBackButKeepTheOptions()
    {
        LocalSettings s = Settings();
        s.music.Value = 0.5f;
        s.bikeSelectionProp[2].Value = 1;
        s.SetSelectedLivery(2, 2010007);
        // Training mode reports the default skin: variation 0 and no livery. Turning it off brings
        // back the stored livery.
        s.SetTrainingMode(true);
        Assert.Equal(0, s.GetSkin().selectedVariations[2]);
        Assert.Equal(-1, s.GetSkin().selectedLiveries[2]);
        s.SetTrainingMode(false);
        Assert.Equal(2010007, s.GetSkin().selectedLiveries[2]);

        MakeGlobals(ServerType.Local);
        s.CheckThatSelectionHasBeenPurchased(); // no store yet: nothing is owned
        Assert.Equal(0, s.GetSelectedVariation(2));
        s.bikeSelectionProp[2].Value = 1;
        // After the restart, bike 2 is back at variation 0 and has no livery for variation 1,
        // while music keeps 0.5.
        s.Clear();

        Restart();
        LocalSettings read = Settings();
        Assert.Equal(0, read.GetSelectedVariation(2));
        Assert.Equal(-1, read.GetSelectedLivery(2, 1));
        Assert.Equal(0.5f, read.music.Value);
    }
}
