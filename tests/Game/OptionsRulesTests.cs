/*
 * Tests the option rules. Option controls bind to settings by exact field name, in both
 * directions. Each performance level sets the post-processing mode, a shader flag and the frame
 * rate. A mapping reset rebinds what the input reads, and a mode change only takes effect after
 * Init.
 */
using Meltetor;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;
using VRacerStart;
using Xunit;

/// <summary>
/// The rules the options rest on: controls bound by field name, the performance levels and the
/// button mappings of the default input.
/// </summary>
public class OptionsRulesTests : GameTest
{
    [Fact]
    public void OptionControlsBindTheSettingNamedOnThem()
    {
        LocalSettings settings = Make<LocalSettingsManager>("settings").Settings;
        Slider music = null;
        Toggle[] types = new Toggle[2];
        EngineHost.Build(() =>
        {
            music = new GameObject("music").AddComponent<Slider>();
            music.gameObject.AddComponent<OptionSliderController>().fieldName = "music";
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = new GameObject("type" + i).AddComponent<Toggle>();
                OptionRadioController radio = types[i].gameObject.AddComponent<OptionRadioController>();
                radio.fieldName = "controllerType";
                radio.value = i;
            }
            // "Music" differs from "music" only in case, and the binding does not match it, so it
            // logs an error.
            new GameObject("misnamed").AddComponent<Slider>().gameObject.AddComponent<OptionSliderController>().fieldName = "Music";
        });
        EngineHost.Frame();

        // The slider shows the default after one frame, and moving it writes back to the setting.
        Assert.Equal(0.8f, music.value);
        music.value = 0.25f;
        Assert.Equal(0.25f, settings.music.Value);
        // Toggles that share a field act as a radio group: switching one on sets the value and
        // turns the others off, and setting the value switches the matching toggle on.
        types[1].isOn = true;
        Assert.Equal(1, settings.controllerType.Value);
        Assert.False(types[0].isOn);
        settings.controllerType.Value = 0;
        Assert.True(types[0].isOn);
        Assert.Contains(EngineHost.Errors, e => e.Contains("PropertyController field not found: Music"));
    }

    [Fact]
    public void EachPerformanceLevelSetsItsPostProcessingAndInGameFrameRate()
    {
        // The rendering component needs a head transform in its private "_head" field.
        VRRendering rendering = Make<VRRendering>("rendering", r => EngineHost.Set(r, "_head", new GameObject("head").transform));
        PerformanceManager performance = Make<PerformanceManager>("performance");
        Assert.Equal(PostProcessMode.Ultra_Performance, rendering.PostProcessMode);

        // At Low, even with InGameFPS set, the target frame rate stays at menuFPS. The shader flag
        // is 1 and post-processing is off.
        performance.CurrentLevel = PerformanceManager.PerformanceLevel.Low;
        performance.InGameFPS = true;
        Assert.Equal(PostProcessMode.OFF, rendering.PostProcessMode);
        Assert.Equal(1f, Shader.GetGlobalFloat(PerformanceManager.IS_QUEST2_SHADER));
        Assert.Equal(performance.menuFPS, Application.targetFrameRate);

        performance.CurrentLevel = PerformanceManager.PerformanceLevel.High;
        performance.InGameFPS = true;
        Assert.Equal(PostProcessMode.Standard, rendering.PostProcessMode);
        Assert.Equal(0f, Shader.GetGlobalFloat(PerformanceManager.IS_QUEST2_SHADER));
        Assert.Equal(performance.inGameFPS, Application.targetFrameRate);
    }

    [Fact]
    public void AMappingResetRebindsWhatTheBikeReadsAndTheGamepadKeepsTheDefaultButtons()
    {
        // A full boot creates the LocalSettingsManager whose input is tested.
        Boot.Start(DataPath);
        EngineHost.Frame();
        DefaultInput input = LocalSettingsManager.Instance.Settings.inputSettings;

        // Mapping 1 puts pause on the left hand trigger and fire on the right stick.
        input.ResetMapping(1);
        Assert.Equal(VRInput.Button.LHandTrigger, input.pauseButton);
        EngineHost.SetButton("VR Right Stick", true);
        EngineHost.Frame();
        Assert.True(input.PressFire());

        // Setting the mode alone does not rebind the input. Init applies mode 2, which moves fire
        // to the left trigger.
        input.mode = 2;
        input.Init();
        Assert.False(input.PressFire());
        EngineHost.SetButton("VR Left Trigger", true);
        EngineHost.Frame();
        Assert.True(input.PressFire());

        input.ResetMapping(0);
        Assert.Equal(VRInput.Button.LIndexTrigger, input.fireButton);
        Assert.Equal(VRInput.Button.Start, input.pauseButton);
    }
}
