/*
 * Checks that ToggleBinder, SliderBinder and RadioBinder keep a control and a PropertyController
 * in step both ways. Each test builds its controls under the shared canvas with Ui and binds them.
 * It then changes the control, by a click through EngineHost.Click or by setting its value, and
 * then the property, asserting after each step that the other side followed.
 */
using Meltetor.UI;
using Meltetor.UI.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BinderTests : GameTest
{
    public class Settings
    {
        public PropertyController<float> volume = new PropertyController<float>(0.25f);
    }

    readonly Transform _canvas;

    public BinderTests()
    {
        _canvas = new GameObject("canvas", typeof(Canvas), typeof(GraphicRaycaster)).transform;
        Make<UnityEngine.EventSystems.EventSystem>("events"); // it delivers the clicks
    }

    /// <summary>
    /// Puts a new object with the given name under parent and gives it a T. SetParent keeps the
    /// world position, and a new object starts at the origin.
    /// </summary>
    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    [Fact]
    public void AToggleAndABoolPropertyFollowEachOther()
    {
        Make<UIMainController>("ui");
        Toggle toggle = Ui<Toggle>("music", _canvas);
        // The group is only there to be removed: after Bind, the toggle is expected to have no
        // group.
        toggle.group = _canvas.gameObject.AddComponent<ToggleGroup>();
        Ui<Text>("label", toggle.transform).gameObject.AddComponent<LocalizedText>();
        PropertyController<bool> music = new PropertyController<bool>(true);

        ToggleBinder.Bind(toggle.gameObject, music, "Music");

        Assert.True(toggle.isOn);
        Assert.Null(toggle.group);
        Assert.Equal("Music", toggle.GetComponentInChildren<Text>().text);
        // The click turns the toggle off, and that false must reach the property. Setting the
        // property back to true must turn the toggle on again.
        Assert.True(EngineHost.Click("canvas/music"));
        Assert.False(music.Value);
        music.Value = true;
        Assert.True(toggle.isOn);
    }

    [Fact]
    public void ASliderAndAFloatFieldFollowEachOtherAndItsLabelShowsTheValue()
    {
        Slider slider = Ui<Slider>("volume", _canvas);
        Text percent = Ui<Text>("percent", slider.transform);
        SliderValueLabel label = percent.gameObject.AddComponent<SliderValueLabel>();
        Settings settings = new Settings();

        SliderBinder.Bind(slider.gameObject, settings, "volume");
        EngineHost.Frame();

        Assert.Equal(0.25f, slider.value);
        // Label trace: 0.25 on the default 0..1 range shows as 25.
        Assert.Equal("25", percent.text);
        // Setting slider.value runs Slider.Set, which fires onValueChanged. The binder is expected
        // to carry that change into settings.volume.
        slider.value = 0.75f;
        Assert.Equal(0.75f, settings.volume.Value);
        settings.volume.Value = 0.5f;
        Assert.Equal(0.5f, slider.value);
        Assert.Equal("50", percent.text);

        // Trace: with max 20 the value 0.5 stays, then min 10 clamps it to 10. Normalized100 then
        // shows (12 - 10) / (20 - 10) * 100 = 20, and OneDecimal shows 12.46 as 12.5.
        slider.maxValue = 20;
        slider.minValue = 10;
        label.display = SliderValueLabel.DisplayType.Normalized100;
        slider.value = 12;
        Assert.Equal("20", percent.text);
        label.display = SliderValueLabel.DisplayType.OneDecimal;
        slider.value = 12.46f;
        Assert.Equal("12.5", percent.text);
    }

    [Fact]
    public void RadioTogglesSelectOneValueOfAnIntProperty()
    {
        Transform group = Ui<ToggleGroup>("group", _canvas).transform;
        GameObject shown = new GameObject("shown");
        PropertyController<int> mode = new PropertyController<int>(1);
        Toggle[] toggles = new Toggle[3];
        for (int i = 0; i < 3; i++)
        {
            toggles[i] = Ui<Toggle>("mode" + i, group);
            RadioBinder.Bind(toggles[i].gameObject, mode, i);
        }
        toggles[2].gameObject.AddComponent<RadioToggle>().showOnSelected = new[] { shown };
        EngineHost.Frame();
        Assert.True(toggles[1].isOn);
        Assert.False(shown.activeSelf);
        // Binding is expected to forbid switching the group off, so one mode always stays on.
        Assert.False(group.GetComponent<ToggleGroup>().allowSwitchOff);

        EngineHost.Click("mode2");
        Assert.Equal(2, mode.Value);
        Assert.False(toggles[1].isOn);
        Assert.True(shown.activeSelf);

        // A change from the property side moves the selection to mode0, and shown hides because
        // mode2 is no longer on.
        mode.Value = 0;
        Assert.True(toggles[0].isOn);
        Assert.False(toggles[2].isOn);
        Assert.False(shown.activeSelf);
    }

    [Fact]
    public void AnUngroupedRadioToggleCannotBeClearedByAClick()
    {
        Toggle alone = Ui<Toggle>("alone", _canvas);
        PropertyController<int> mode = new PropertyController<int>(3);
        RadioBinder.Bind(alone.gameObject, mode, 3);

        // An ungrouped Toggle would flip off on a click. The radio binding is expected to keep it
        // on and leave mode at 3.
        EngineHost.Click("alone");

        Assert.True(alone.isOn);
        Assert.Equal(3, mode.Value);
    }
}
