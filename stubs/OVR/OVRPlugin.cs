// Stand-in for OVRPlugin (Oculus / Meta XR integration), written for this project: plain; reports a
// headset that is worn and has input focus unless the host says otherwise (EngineHost.SetOVR...).
using UnityEngine;

public static class OVRPlugin
{
    public enum FoveatedRenderingLevel
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        HighTop = 4
    }

    public enum LayerSharpenType
    {
        None = 0,
        Normal,
        Quality,
        Automatic
    }

    public enum SystemHeadset
    {
        None,
        Oculus_Quest,
        Oculus_Quest_2,
        Meta_Quest_Pro,
        Meta_Quest_3,
        Rift_CV1,
        Rift_S,
        Oculus_Link_Quest,
        Oculus_Link_Quest_2,
        Meta_Link_Quest_Pro,
        Meta_Link_Quest_3
    }

    internal static bool s_UserPresent;
    internal static bool s_HasInputFocus;
    internal static bool s_ShouldQuit;
    internal static SystemHeadset s_Headset;

    static OVRPlugin()
    {
        Reset();
        Engine.OnReset += Reset;
    }

    internal static void Reset()
    {
        s_UserPresent = true;
        s_HasInputFocus = true;
        s_ShouldQuit = false;
        s_Headset = SystemHeadset.None;
        foveatedRenderingLevel = FoveatedRenderingLevel.Off;
    }

    /// <summary>The headset is worn (EngineHost.SetOVRUserPresent).</summary>
    public static bool userPresent { get { return s_UserPresent; } }

    /// <summary>The app has input focus, no system overlay on top (EngineHost.SetOVRInputFocus).</summary>
    public static bool hasInputFocus { get { return s_HasInputFocus; } }

    /// <summary>The system asked the app to quit (EngineHost.SetOVRShouldQuit).</summary>
    public static bool shouldQuit { get { return s_ShouldQuit; } }

    public static FoveatedRenderingLevel foveatedRenderingLevel { get; set; }
}
