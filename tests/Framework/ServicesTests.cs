using Meltetor.VR;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest
{
    [Fact]
    public void SceneServicesAreLookedUpAndReplaced()
    {
        VRRendering first = Make<VRRendering>("rendering", r => EngineHost.Set(r, "_head", r.transform));
        Make<JServicesLookUp>("lookup");

        Assert.Same(first, JServices.Get<IVRRendering>());

        VRRendering second = Make<VRRendering>("rendering2", r => EngineHost.Set(r, "_head", r.transform));
        Assert.Same(second, JServices.Get<IVRRendering>());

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
}
