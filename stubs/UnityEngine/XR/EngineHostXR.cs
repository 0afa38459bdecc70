// The host's part of the XR stand-in, written for this project and called only by start/ and the
// tests: makes a headset with two controllers present, puts them at a pose, and shows the haptic
// impulses the game sent them.
using System.Collections.Generic;
using UnityEngine.XR;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public struct XRHapticImpulse
        {
            public XRNode node;
            public float amplitude;
            public float duration;
        }

        /// <summary>Every InputDevice.SendHapticImpulse that reached a controller since the last Reset.</summary>
        public static List<XRHapticImpulse> XRHapticImpulses { get { return XRState.HapticImpulses; } }

        /// <summary>Connects (or disconnects) a headset and its left and right controllers: an XR
        /// display subsystem is registered (so VR counts as on) and InputDevices lists the three
        /// devices, raising deviceConnected / deviceDisconnected.</summary>
        public static void XRDevicePresent(bool present)
        {
            XRState.SetPresent(present);
        }

        /// <summary>Puts a tracked node (the head, a hand) at a pose in the tracking space, as the
        /// player moves; InputTracking reports it, the cameras follow the head.</summary>
        public static void XRPose(XRNode node, Vector3 position, Quaternion rotation)
        {
            XRNodePose pose = XRState.Pose(node);
            pose.position = position;
            pose.rotation = rotation;
        }
    }
}
