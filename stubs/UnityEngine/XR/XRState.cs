// Part of the stand-in for the Unity engine's XR module, written for this project: the simulated
// headset and controllers that the host makes present and moves through EngineHost (tracked), and
// the haptic impulses sent to them. Until then there is no device, as with no headset.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    internal sealed class XRDeviceRecord
    {
        public ulong id;
        public string name;
        public XRNode node;
        public InputDeviceCharacteristics characteristics;
        public InputDeviceRole role;
        public bool haptics;
        public bool connected;
    }

    internal sealed class XRNodePose
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public bool tracked = true;
    }

    internal static class XRState
    {
        internal const string HeadName = "Oculus Headset";
        internal const string ControllerName = "Oculus Touch Controller";

        internal static readonly List<XRDeviceRecord> Devices = new List<XRDeviceRecord>();
        internal static readonly Dictionary<XRNode, XRNodePose> Poses = new Dictionary<XRNode, XRNodePose>();
        internal static readonly List<EngineHost.XRHapticImpulse> HapticImpulses = new List<EngineHost.XRHapticImpulse>();
        internal static XRDisplaySubsystem Display;
        internal static bool Present;
        private static ulong s_NextId = 1;

        static XRState()
        {
            Engine.OnReset += Reset;
        }

        /// <summary>Makes sure the reset hook is in place.</summary>
        internal static void Init()
        {
        }

        internal static void Reset()
        {
            InputDevices.ClearHandlers();
            Devices.Clear();
            Poses.Clear();
            HapticImpulses.Clear();
            if (Display != null) Display.Destroy();
            Display = null;
            Present = false;
            XRSettings.Reset();
        }

        /// <summary>The nodes the headset and the two controllers report.</summary>
        internal static readonly XRNode[] TrackedNodes =
        {
            XRNode.LeftEye, XRNode.RightEye, XRNode.CenterEye, XRNode.Head, XRNode.LeftHand, XRNode.RightHand
        };

        internal static bool IsHeadNode(XRNode node)
        {
            return node == XRNode.Head || node == XRNode.CenterEye || node == XRNode.LeftEye || node == XRNode.RightEye;
        }

        internal static void SetPresent(bool present)
        {
            if (present == Present) return;
            Present = present;
            if (present)
            {
                Display = new XRDisplaySubsystem();
                Display.Start();
                SubsystemManager.Register(Display);
                Connect(HeadName, XRNode.CenterEye, InputDeviceCharacteristics.HeadMounted | InputDeviceCharacteristics.TrackedDevice, InputDeviceRole.Generic, false);
                Connect(ControllerName + " - Left", XRNode.LeftHand,
                    InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.Left,
                    InputDeviceRole.LeftHanded, true);
                Connect(ControllerName + " - Right", XRNode.RightHand,
                    InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.Right,
                    InputDeviceRole.RightHanded, true);
            }
            else
            {
                if (Display != null) Display.Destroy();
                Display = null;
                foreach (XRDeviceRecord d in Devices.ToArray())
                {
                    d.connected = false;
                    Devices.Remove(d);
                    InputDevices.RaiseDisconnected(new InputDevice(d.id));
                }
            }
        }

        private static void Connect(string name, XRNode node, InputDeviceCharacteristics characteristics, InputDeviceRole role, bool haptics)
        {
            XRDeviceRecord d = new XRDeviceRecord
            {
                id = s_NextId++,
                name = name,
                node = node,
                characteristics = characteristics,
                role = role,
                haptics = haptics,
                connected = true
            };
            Devices.Add(d);
            InputDevices.RaiseConnected(new InputDevice(d.id));
        }

        internal static XRDeviceRecord Find(ulong id)
        {
            foreach (XRDeviceRecord d in Devices)
            {
                if (d.id == id && d.connected) return d;
            }
            return null;
        }

        /// <summary>The device that reports a node: the headset for the head and eye nodes.</summary>
        internal static XRDeviceRecord AtNode(XRNode node)
        {
            XRNode key = IsHeadNode(node) ? XRNode.CenterEye : node;
            foreach (XRDeviceRecord d in Devices)
            {
                if (d.connected && d.node == key) return d;
            }
            return null;
        }

        internal static XRNodePose Pose(XRNode node)
        {
            XRNodePose pose;
            if (!Poses.TryGetValue(node, out pose))
            {
                pose = new XRNodePose();
                Poses[node] = pose;
            }
            return pose;
        }

        /// <summary>A stable id for each tracked node (what XRNodeState.uniqueID reports).</summary>
        internal static ulong NodeId(XRNode node) { return 1000UL + (ulong)node; }
    }
}
