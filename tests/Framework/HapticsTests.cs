/*
 * Tests the Haptics component over its Oculus and generic backends, and its vest event calls.
 * Scene makes the component with a backend type and support mode, then runs one frame so the
 * backend started in Start exists before any call. The Oculus checks read the clips played on the
 * OVRHaptics channels. The generic checks read the XR impulses EngineHost records. The vest checks
 * read the played and looping event ids kept by BhapticsLibrary.
 */
using System.Linq;
using Bhaptics.SDK2;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

public class HapticsTests : GameTest
{
    static Haptics Scene(Haptics.Type type, Haptics.HapticsSupport support = Haptics.HapticsSupport.Always)
    {
        Haptics haptics = Make<Haptics>("haptics", h =>
        {
            h.type = type;
            h.support = support;
        });
        EngineHost.Frame(); // the backend starts in Start
        return haptics;
    }

    /// <summary>The strength of a clip the Oculus backend made: its odd samples.</summary>
    static int Strength(OVRHapticsClip clip) { return Mathf.RoundToInt(clip.Samples[1] / 2.55f); }

    [Fact]
    public void AOneShotReachesTheOculusControllerForItsTime()
    {
        Haptics haptics = Scene(Haptics.Type.Oculus);

        // Left hand, strength 50, for 0.04 s. The clip is played only on the next frame.
        haptics.OneShot(true, 50, 0.04f);
        EngineHost.Frame();

        Assert.Equal(1, OVRHaptics.LeftChannel.PlayedCount);
        Assert.Equal(new byte[] { 0, 128, 0, 128, 0, 128, 0, 128, 0, 128 }, OVRHaptics.LeftChannel.LastPlayedClip.Samples);
        Assert.Equal(0, OVRHaptics.RightChannel.PlayedCount);
        EngineHost.RunFrames(5);
        Assert.Equal(2, OVRHaptics.LeftChannel.PlayedCount); // 0.04 s at 60 frames a second
    }

    [Fact]
    public void TheStrongestOfOneShotsAndTheContinuousLevelPlays()
    {
        Haptics haptics = Scene(Haptics.Type.Oculus);
        // A continuous 20 and a 0.02 s one-shot of 100 are both pending on the right hand. The
        // first frame plays the one-shot, clamped to 99. Once it has run out, the next frame falls
        // back to 20.
        haptics.SetContinuous(false, 20);
        haptics.OneShot(false, 100, 0.02f);

        EngineHost.Frame();
        Assert.Equal(99, Strength(OVRHaptics.RightChannel.LastPlayedClip)); // clips stop at 99
        EngineHost.Frame();
        Assert.Equal(20, Strength(OVRHaptics.RightChannel.LastPlayedClip));

        // After Enable(1, false), a new continuous level plays nothing. The right channel keeps
        // only its two earlier clips.
        haptics.Enable(1, false);
        haptics.SetContinuous(false, 40);
        EngineHost.Frame();
        Assert.Equal(2, OVRHaptics.RightChannel.PlayedCount); // nothing while disabled
    }

    [Fact]
    public void TheGenericBackendSendsImpulsesToTheDevicesFoundAtItsFirstOneShot()
    {
        // The generic backend looks for devices at its first one-shot. No XR device is present
        // then, so a later one-shot sends nothing even after a device appears.
        Haptics early = Scene(Haptics.Type.Generic);
        early.OneShot(true, 50);
        EngineHost.XRDevicePresent(true);
        early.OneShot(true, 50);
        Assert.Empty(EngineHost.XRHapticImpulses);

        // A backend made after the device is present finds it at its first one-shot. It sends one
        // right-hand impulse of amplitude 50/100 = 0.5, lasting defaultOneShotTime.
        Haptics late = Scene(Haptics.Type.Generic);
        late.OneShot(false, 50);

        EngineHost.XRHapticImpulse impulse = Assert.Single(EngineHost.XRHapticImpulses);
        Assert.Equal(XRNode.RightHand, impulse.node);
        Assert.Equal(0.5f, impulse.amplitude);
        Assert.Equal(late.defaultOneShotTime, impulse.duration);
    }

    [Fact]
    public void WithoutVRAVROnlySetupIsSilent()
    {
        // With VROnly support and no VR device, the Oculus channel never receives a clip.
        Haptics haptics = Scene(Haptics.Type.Oculus, Haptics.HapticsSupport.VROnly);

        haptics.OneShot(true, 50);
        EngineHost.Frame();

        Assert.Equal(0, OVRHaptics.LeftChannel.ClipCount);
    }

    [Fact]
    public void VestEventsArePlayedAndLoopsRestartOnlyOnAnIntensityChange()
    {
        Haptics haptics = Scene(Haptics.Type.Generic);

        // A loop restarts only when its rounded intensity changes, so only 0.8 plays brake a
        // second time. Intensity 0 stops the loop, and Clear stops any loop left running.
        haptics.PlayOneShot(Haptics.Event.landing_from_air);
        haptics.PlayLoop(Haptics.Event.brake, 0.5f, 0, true);
        haptics.PlayLoop(Haptics.Event.brake, 0.51f, 0, true); // rounds to the same 0.05 step
        haptics.PlayLoop(Haptics.Event.brake, 0.8f, 0, true);
        Assert.Equal(new[] { "landing_from_air", "brake", "brake" }, BhapticsLibrary.PlayedEventIds);
        Assert.Equal(new[] { "brake" }, BhapticsLibrary.LoopingEventIds);

        haptics.PlayLoop(Haptics.Event.brake, 0f, 0, true);
        Assert.Empty(BhapticsLibrary.LoopingEventIds);

        haptics.PlayLoop(Haptics.Event.accelerate);
        haptics.Clear();
        Assert.Empty(BhapticsLibrary.LoopingEventIds);
    }
}
