/*
 * Tests that EnumBinder ties an int PropertyController to a picker with previous and next buttons,
 * a value label and optional marks. The constructor puts the picker under a canvas with a
 * GraphicRaycaster and adds an EventSystem, so EngineHost.Click can reach the buttons by their
 * path. The assertions show how the label format works: "$" takes the template's text and "*"
 * takes the chosen value. For example, "$: *" with "Speed" reads "Speed: slow".
 */
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EnumBinderTests : GameTest
{
    readonly Transform _picker;
    readonly TextMeshProUGUI _label, _template;
    readonly Transform _marks;

    /// <summary>A picker: previous and next buttons, a value label, a name template and two marks.</summary>
    public EnumBinderTests()
    {
        _picker = BinderTests.Ui<RectTransform>("picker", new GameObject("canvas", typeof(Canvas), typeof(GraphicRaycaster)).transform);
        Make<UnityEngine.EventSystems.EventSystem>("events"); // it delivers the clicks
        BinderTests.Ui<Button>("previous", _picker);
        BinderTests.Ui<Button>("next", _picker);
        _label = BinderTests.Ui<TextMeshProUGUI>("value", _picker);
        _label.text = "$: *";
        _template = BinderTests.Ui<TextMeshProUGUI>("name", _picker);
        _template.text = "Speed";
        // The marks parent starts with one grey and one yellow image. After binding three choices
        // the test expects three children, each grey or yellow.
        _marks = new GameObject("marks").transform;
        BinderTests.Ui<Image>("idle", _marks).color = Color.grey;
        BinderTests.Ui<Image>("lit", _marks).color = Color.yellow;
    }

    /// <summary>
    /// Colour of the i-th mark. The tests use it to see which choice is lit.
    /// </summary>
    Color Mark(int i) { return _marks.GetChild(i).GetComponent<Image>().color; }

    [Fact]
    public void NamedChoicesStepAndWrapWithOneMarkLit()
    {
        PropertyController<int> speed = new PropertyController<int>(0);

        // The range 0..2 pairs with three names. From 0, previous wraps to 2, and from 2, next
        // wraps back to 0.
        EnumBinder.Bind(_picker.gameObject, _template, _label, _marks, speed, new Vector2Int(0, 2), new[] { "slow", "mid", "fast" });

        Assert.Equal("Speed: slow", _label.text);
        // After binding, the template is hidden and only its text lives on in the label.
        Assert.False(_template.enabled);
        Assert.Equal(3, _marks.childCount);
        EngineHost.Click("picker/previous");
        Assert.Equal(2, speed.Value);
        Assert.Equal("Speed: fast", _label.text);
        Assert.Equal(Color.yellow, Mark(2));
        Assert.Equal(Color.grey, Mark(1));
        EngineHost.Click("picker/next");
        Assert.Equal(0, speed.Value);
        Assert.Equal(Color.yellow, Mark(0));
        Assert.Equal(Color.grey, Mark(2));
    }

    [Fact]
    public void IntChoicesHoldTheValuesAndIgnoreOnesOutsideTheList()
    {
        PropertyController<int> laps = new PropertyController<int>(20);
        // With a list of ints the property holds the listed values themselves, not indices. From
        // 20, two nexts give 30 and then wrap to 10.
        EnumBinder.Bind(_picker.gameObject, _template, _label, null, laps, new[] { 10, 20, 30 });

        EngineHost.Click("picker/next");
        EngineHost.Click("picker/next");
        Assert.Equal(10, laps.Value);
        Assert.Equal("Speed: 10", _label.text);

        // 15 is not in the list, so a click leaves it unchanged and the label shows it as is.
        laps.Value = 15;
        EngineHost.Click("picker/next");
        Assert.Equal(15, laps.Value);
        Assert.Equal("Speed: 15", _label.text);
    }
}
