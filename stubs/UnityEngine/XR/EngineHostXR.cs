// The host's part of the XR stand-in, written for this project and called only by start/ and the
// tests: makes a headset with two controllers present, moves them, and shows the haptic impulses the
// game sent them.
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

        /// <summary>Puts a tracked node at a pose of the tracking space (metres; x right, y up, z
        /// forward): the head (with its eyes) or a hand.</summary>
        public static void XRPose(XRNode node, Vector3 position, Quaternion rotation)
        {
            foreach (XRNode n in XRState.TrackedNodes)
            {
                if (n == node || (XRState.IsHeadNode(node) && XRState.IsHeadNode(n)))
                {
                    XRState.Pose(n).position = position;
                    XRState.Pose(n).rotation = rotation;
                }
            }
        }
    }
}
