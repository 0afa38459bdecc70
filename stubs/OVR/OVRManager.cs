// Stand-in for OVRManager (Oculus / Meta XR integration), written for this project: plain, holds the
// settings the game reads and writes.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    private static readonly OVRDisplay s_Display = new OVRDisplay();

    static OVRManager()
    {
        Engine.OnReset += s_Display.ClearHandlers;
    }

    /// <summary>Never null here, whether or not an OVRManager is in the scene.</summary>
    public static OVRDisplay display { get { return s_Display; } }

    /// <summary>None: no headset is known here.</summary>
    public static OVRPlugin.SystemHeadset systemHeadsetType { get { return OVRPlugin.SystemHeadset.None; } }

    public bool isInsightPassthroughEnabled;
    public bool enableDynamicResolution;
    public float maxDynamicResolutionScale = 1f;
    public float quest3MaxDynamicResolutionScale = 1f;
    public OVRPlugin.LayerSharpenType sharpenType = OVRPlugin.LayerSharpenType.None;
}
