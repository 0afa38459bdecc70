/*
 * Covers VRInput, which reads the triggers of its mapping asset every frame and exposes each
 * button's state: GetDown and GetUp for the frame an edge happens, IsDown while the button is
 * held, an OnPress event, and lookups by button or by name. Scene builds the VRInput around a
 * fresh VRTriggerMap, and EngineHost sets button and axis values and advances frames.
 */
using System.Collections.Generic;
using Meltetor.VR;
using UnityEngine;
using Xunit;
using Button = Meltetor.VR.VRInput.Button;

public class VRInputTests : GameTest
{
    static VRTrigger Trigger(Button mapping, VRTrigger.Type type, string axis)
    {
        return new VRTrigger { mapping = mapping, type = type, axisName = axis };
    }

    /// <summary>A VRInput whose mapping asset holds the triggers.</summary>
    static void Scene(params VRTrigger[] triggers)
    {
        VRTriggerMap map = ScriptableObject.CreateInstance<VRTriggerMap>();
        map.triggers = new List<VRTrigger>(triggers);
        // The mapping asset is assigned in the lambda that sets up the new component.
        Make<VRInput>("input", i => i.defaultMapping = map);
    }

    [Fact]
    public void AButtonIsDownWhileHeldAndPressedAndReleasedForOneFrame()
    {
        Scene(Trigger(Button.One, VRTrigger.Type.Button, "Fire1"));
        int presses = 0;
        // Subscribed before the first frame so that the single press is counted.
        VRInput.GetTrigger(Button.One).OnPress += () => presses++;

        EngineHost.SetButton("Fire1", true);
        EngineHost.Frame();
        Assert.True(VRInput.GetDown(Button.One));
        Assert.True(VRInput.IsDown(Button.One));
        // The second frame held shows that GetDown lasts one frame while IsDown stays true.
        EngineHost.Frame();
        Assert.False(VRInput.GetDown(Button.One));
        Assert.True(VRInput.IsDown(Button.One));

        EngineHost.SetButton("Fire1", false);
        EngineHost.Frame();
        Assert.True(VRInput.GetUp(Button.One));
        Assert.False(VRInput.IsDown(Button.One));
        EngineHost.Frame();
        Assert.False(VRInput.GetUp(Button.One));
        // A press held over several frames raises OnPress only once.
        Assert.Equal(1, presses);
    }

    [Fact]
    public void AnAxisPressesAtTheThresholdButIsDownOnlyAboveIt()
    {
        Scene(Trigger(Button.PrimaryIndexTrigger, VRTrigger.Type.Axis, "Trigger"));

        EngineHost.SetAxis("Trigger", 0.6f);
        EngineHost.Frame();
        Assert.True(VRInput.GetDown(Button.PrimaryIndexTrigger));
        // At exactly the threshold of 0.6 the trigger counts as pressed on this frame but not yet
        // as held down.
        Assert.False(VRInput.IsDown(Button.PrimaryIndexTrigger));
        // GetFirstPressed returns the trigger that was pressed on this frame.
        Assert.Same(VRInput.GetTrigger(Button.PrimaryIndexTrigger), VRInput.GetFirstPressed(false));

        EngineHost.SetAxis("Trigger", 0.7f);
        EngineHost.Frame();
        Assert.False(VRInput.GetDown(Button.PrimaryIndexTrigger));
        Assert.True(VRInput.IsDown(Button.PrimaryIndexTrigger));

        EngineHost.SetAxis("Trigger", 0.59f);
        EngineHost.Frame();
        // 0.59 falls below the threshold, so the release edge fires.
        Assert.True(VRInput.GetUp(Button.PrimaryIndexTrigger));
    }

    [Fact]
    public void ARangedAxisIsRemappedAndCanBeInverted()
    {
        VRTrigger stick = Trigger(Button.PrimaryThumbstickUp, VRTrigger.Type.Axis, "Vertical");
        stick.vMin = -1;
        stick.vMax = 1;
        // The range -1..1 is remapped to 0..1 and then inverted, because Zero is the pressed
        // value: 0.5 becomes (0.5 + 1) / 2 = 0.75, and 1 - 0.75 = 0.25.
        stick.pressedValue = VRTrigger.PressedValue.Zero;
        Scene(stick);

        EngineHost.SetAxis("Vertical", 0.5f);
        EngineHost.Frame();
        Assert.Equal(0.25f, stick.Value);
        EngineHost.SetAxis("Vertical", -1f);
        EngineHost.Frame();
        // -1 remaps to 0 and inverts to 1, so the stick counts as pressed.
        Assert.True(VRInput.GetDown(Button.PrimaryThumbstickUp));
    }

    [Fact]
    public void DuplicateAndMissingMappingsAreErrors()
    {
        VRTrigger first = Trigger(Button.Start, VRTrigger.Type.Button, "Fire1");
        // Two triggers map to Start: the first is kept and the second is logged as a duplicate.
        Scene(first, Trigger(Button.Start, VRTrigger.Type.Button, "Fire2"));

        // Lookup by name ignores case.
        Assert.Same(first, VRInput.GetTriggerByMapping("START"));
        Assert.Single(VRInput.AllButtons);
        Assert.Contains("Duplicate mapping: Start", EngineHost.Errors);

        Assert.False(VRInput.GetDown(Button.Back));
        Assert.Null(VRInput.GetTrigger(Button.Back));
        // Each call that asks for an unmapped button logs its own error, so GetDown and GetTrigger
        // give two.
        Assert.Equal(2, EngineHost.Errors.FindAll(e => e == "No mapping for Back").Count);
        Assert.False(VRInput.IsDown(Button.None));
        // Button.None reads false without an error, so the total is the duplicate plus the two
        // missing-mapping errors.
        Assert.Equal(3, EngineHost.Errors.Count);
    }

    [Fact]
    public void ATriggerIsFoundByTheNameOfItsButton()
    {
        VRTrigger trigger = Trigger(Button.PrimaryIndexTrigger, VRTrigger.Type.Axis, "Trigger");
        Scene(trigger);

        Assert.Same(trigger, VRInput.GetTriggerByMapping("primaryindextrigger"));
        // The display name is the button enum's name.
        Assert.Equal("PrimaryIndexTrigger", trigger.DisplayName(0));
    }
}
