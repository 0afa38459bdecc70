// Stand-in for OVRPlugin (Oculus / Meta XR integration), written for this project: plain; reports a
// headset that is worn and has input focus.
using UnityEngine;

public static class OVRPlugin
{
    public enum FoveatedRenderingLevel
    {
        Off = 0
    }

    public enum LayerSharpenType
    {
        None = 0,
        Normal = 1 << 13,
        Quality = 1 << 16
    }

    public enum SystemHeadset
    {
        None
    }

    static OVRPlugin()
    {
        Reset();
        Engine.OnReset += Reset;
    }

    private static void Reset()
    {
        foveatedRenderingLevel = FoveatedRenderingLevel.Off;
    }

    /// <summary>The headset is worn.</summary>
    public static bool userPresent { get { return true; } }

    /// <summary>The app has input focus, no system overlay on top.</summary>
    public static bool hasInputFocus { get { return true; } }

    /// <summary>The system asked the app to quit.</summary>
    public static bool shouldQuit { get { return false; } }

    public static FoveatedRenderingLevel foveatedRenderingLevel { get; set; }
}
