// The host's part of the Oculus integration stand-in, written for this project and called only by
// start/ and the tests: the headset state OVRPlugin reports and the recenter event.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Whether the headset is worn (OVRPlugin.userPresent); true after Reset.</summary>
        public static void SetOVRUserPresent(bool present) { OVRPlugin.s_UserPresent = present; }

        /// <summary>Whether the app has input focus (OVRPlugin.hasInputFocus); true after Reset.</summary>
        public static void SetOVRInputFocus(bool focus) { OVRPlugin.s_HasInputFocus = focus; }

        /// <summary>Whether the system asks the app to quit (OVRPlugin.shouldQuit); false after Reset.</summary>
        public static void SetOVRShouldQuit(bool quit) { OVRPlugin.s_ShouldQuit = quit; }

        /// <summary>What OVRManager.systemHeadsetType reports; None after Reset.</summary>
        public static void SetOVRHeadset(OVRPlugin.SystemHeadset headset) { OVRPlugin.s_Headset = headset; }

        /// <summary>Raises OVRManager.display.RecenteredPose, as when the user recenters the view.</summary>
        public static void OVRRecenter() { OVRManager.display.RaiseRecentered(); }
    }
}
