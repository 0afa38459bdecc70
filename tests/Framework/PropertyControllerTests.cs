/*
 * Tests PropertyController and its typed, float and animated variants. It covers when
 * OnValueWillChange and OnValueChanged fire, how an equal value suppresses them, and how
 * RestorePreviousValue swaps back. _log collects event text in order, so each test checks one
 * sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PropertyControllerTests : GameTest
{
    readonly List<string> _log = new List<string>();

    [Fact]
    public void AChangeIsAnnouncedBeforeAndAfterAndCanBeUndone()
    {
        PropertyController p = new PropertyController("a");
        p.OnValueWillChange += v => _log.Add("will " + v);
        p.OnValueChanged += v => _log.Add("now " + v);

        // Setting b logs will a and now b. The second b is equal and logs nothing. The forced set
        // logs will b and now b. The first restore goes back to a and the second to b, so each
        // restore swaps current and previous.
        p.Value = "b";
        p.Value = "b";
        p.SetValueAndForceEvents("b");
        p.RestorePreviousValue();
        p.RestorePreviousValue();

        Assert.Equal(new[] { "will a", "now b", "will b", "now b", "will b", "now a", "will a", "now b" }, _log);

        PropertyController empty = new PropertyController();
        empty.OnValueChanged += v => _log.Add("null again");
        empty.Value = null; // a null value always counts as a change
        Assert.Equal("null again", _log[_log.Count - 1]);
    }

    [Fact]
    public void TypedPropertiesCompareComparableValuesOnly()
    {
        PropertyController<int> count = new PropertyController<int>(1);
        count.OnValueChanged += v => _log.Add("count " + v);
        count.Value = 2;
        count.SetValueAndForceEvents(2); // forced: the previous value stays 1
        count.RestorePreviousValue();

        PropertyController<Vector3> position = new PropertyController<Vector3>(Vector3.one);
        position.OnValueChanged += v => _log.Add("position");
        // Vector3 is not IComparable, so setting an equal value still fires. After
        // ClearEventListeners, the second set logs nothing.
        position.Value = Vector3.one;
        position.ClearEventListeners();
        position.Value = Vector3.one;

        Assert.Equal(new[] { "count 2", "count 2", "count 1", "position" }, _log);
    }

    [Fact]
    public void FloatPropertiesCompareExactlySoNaNAlwaysChanges()
    {
        PropertyControllerFloat f = new PropertyControllerFloat(0.5f);
        f.OnValueWillChange += v => _log.Add("will " + v);
        f.Value = 0.5f;
        // The equal 0.5 logs nothing. NaN never equals itself, so NaN sets are never suppressed as
        // equal.
        f.Value = float.NaN;
        f.Value = float.NaN;
        f.RestorePreviousValue();

        Assert.Equal(new[] { "will 0.5", "will NaN", "will NaN" }, _log);
        Assert.True(float.IsNaN(f.Value));
    }

    [Fact]
    public void AnAnimatedFloatMovesToItsTargetOverFramesAtItsSpeed()
    {
        EngineHost.Frame();
        PropertyControllerAnimatedFloat f = new PropertyControllerAnimatedFloat(0f, 0.2f); // 5 units a second
        List<float> values = new List<float>();
        f.OnValueChanged += values.Add;

        f.Value = 1f;
        // At 60 frames a second each step is 5/60. Ten frames later the value is 11 steps in, and
        // 12 steps reach 1 exactly.
        Assert.Equal(5f / 60f, f.Value, 4); // the first step is taken at once

        EngineHost.RunFrames(10);
        Assert.Equal(11 * 5f / 60f, f.Value, 4);
        EngineHost.RunFrames(3);
        Assert.Equal(1f, f.Value);
        int steps = values.Count;
        EngineHost.Frame();
        Assert.Equal(steps, values.Count);
        // Once the target is reached, no further change is announced and the shared
        // AnimatedFloatController object is deactivated.
        Assert.False(AnimatedFloatController.Instance.gameObject.activeSelf);

        // A forced value is announced at once rather than animated toward.
        f.SetValueAndForceEvents(0.25f);
        Assert.Equal(0.25f, values[values.Count - 1]);
    }
}
