// The host's part of the XR stand-in, written for this project and called only by start/ and the
// tests: makes a headset with two controllers present, feeds their poses and feature values, and
// shows the haptic impulses the game sent them.
using System.Collections.Generic;
using UnityEngine.XR;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public struct XRHapticImpulse
        {
            public XRNode node;
            public uint channel;
            public float amplitude;
            public float duration;
        }

        /// <summary>Every InputDevice.SendHapticImpulse that reached a controller since the last Reset.</summary>
        public static List<XRHapticImpulse> XRHapticImpulses { get { return XRState.HapticImpulses; } }

        /// <summary>How many times InputTracking.Recenter was called since the last Reset.</summary>
        public static int XRRecenterCount { get { return XRState.RecenterCount; } }

        /// <summary>Connects (or disconnects) a headset and its left and right controllers: an XR
        /// display subsystem is registered (so VR counts as on) and InputDevices lists the three
        /// devices, raising deviceConnected / deviceDisconnected.</summary>
        public static void XRDevicePresent(bool present)
        {
            XRState.SetPresent(present);
        }

        /// <summary>The tracked pose of a node (the head, eye and center-eye nodes move together);
        /// the node counts as tracked.</summary>
        public static void SetXRNodePose(XRNode node, Vector3 position, Quaternion rotation)
        {
            foreach (XRNode n in SameDevice(node))
            {
                XRNodePose pose = XRState.Pose(n);
                pose.position = position;
                pose.rotation = rotation;
                pose.tracked = true;
            }
        }

        public static void SetXRNodeTracked(XRNode node, bool tracked)
        {
            foreach (XRNode n in SameDevice(node)) XRState.Pose(n).tracked = tracked;
        }

        /// <summary>The value InputDevice.TryGetFeatureValue returns for the usage (by its name, e.g.
        /// "UserPresence", "Trigger", "PrimaryButton") on the device at the node; null removes it.</summary>
        public static void SetXRFeature(XRNode node, string usageName, object value)
        {
            XRDeviceRecord d = XRState.AtNode(node);
            if (d == null)
            {
                Debug.LogWarning("EngineHost.SetXRFeature: no XR device at " + node + " (call XRDevicePresent(true) first)");
                return;
            }
            if (value == null) d.features.Remove(usageName);
            else d.features[usageName] = value;
        }

        private static IEnumerable<XRNode> SameDevice(XRNode node)
        {
            if (!XRState.IsHeadNode(node)) return new[] { node };
            return new[] { XRNode.Head, XRNode.CenterEye, XRNode.LeftEye, XRNode.RightEye };
        }
    }
}
