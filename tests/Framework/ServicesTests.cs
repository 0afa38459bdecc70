/*
 * Tests JServices registration and lookup through JServicesLookUp. A newer scene service of the
 * same interface replaces the older one, and destroying it clears the entry. Registering something
 * that is not an IService is refused with an error. A service that never registered is logged as
 * missing once, and Require makes it get found.
 */
using Meltetor.VR;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest
{
    [Fact]
    public void SceneServicesAreLookedUpAndReplaced()
    {
        // VRRendering gets its _head field set to its own transform through EngineHost.Set.
        VRRendering first = Make<VRRendering>("rendering", r => EngineHost.Set(r, "_head", r.transform));
        Make<JServicesLookUp>("lookup");

        Assert.Same(first, JServices.Get<IVRRendering>());

        VRRendering second = Make<VRRendering>("rendering2", r => EngineHost.Set(r, "_head", r.transform));
        Assert.Same(second, JServices.Get<IVRRendering>());

        // Destroying the newer service leaves no entry at all, not a fallback to the first one.
        Object.DestroyImmediate(second.gameObject);
        Assert.Null(JServices.Get<IVRRendering>());
    }

    [Fact]
    public void OnlyServicesAreRegistered()
    {
        Make<JServicesLookUp>("lookup");
        JServices.Register<object>("not a service");

        Assert.Null(JServices.Get<object>());
        Assert.Contains(EngineHost.Errors, e => e.Contains("must implement IService"));
    }

    /// <summary>A scene service that registers only when the locator asks it to.</summary>
    class Radio : MonoBehaviour, IService
    {
        public void RegisterService() { JServices.Register(this); }
    }

    class Clock : MonoBehaviour, IService
    {
        public void RegisterService() { JServices.Register(this); }
    }

    [Fact]
    public void MissingServicesAreLookedUpOnDemandAndLoggedOnce()
    {
        Radio radio = Make<Radio>("radio");
        Assert.Same(radio, JServices.Get<Radio>()); // the new locator scans the scene

        // Clock registers only when asked. Two Get calls both miss, but the error is logged only
        // once.
        Clock clock = Make<Clock>("clock");
        Assert.Null(JServices.Get<Clock>());
        Assert.Null(JServices.Get<Clock>());
        Assert.Single(EngineHost.Errors, e => e.Contains("Missing service: " + typeof(Clock)));

        // Require, on behalf of radio, lets the next Get find the clock.
        JServices.Require<Clock>(radio);
        Assert.Same(clock, JServices.Get<Clock>());

        // No IVRRendering exists in this scene, so Require logs that the requirement could not be
        // met.
        JServices.Require<IVRRendering>(radio);
        Assert.Contains(EngineHost.Errors, e => e.Contains("requires a service that could not be found"));
    }
}
