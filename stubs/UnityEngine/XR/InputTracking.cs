// Stand-in for UnityEngine.XR.InputTracking (Unity engine), written for this project: the poses of the
// tracked nodes, as the host set them with EngineHost.SetXRNodePose (zero and identity otherwise).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        /// <summary>When set, the head and eye nodes report no position (zero).</summary>
        public static bool disablePositionalTracking { get; set; }

        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            if (nodeStates == null) throw new ArgumentNullException("nodeStates");
            nodeStates.Clear();
            if (!XRState.Present) return;
            foreach (XRNode node in XRState.TrackedNodes)
            {
                XRNodePose pose = XRState.Pose(node);
                XRNodeState state = new XRNodeState();
                state.nodeType = node;
                state.uniqueID = XRState.NodeId(node);
                state.tracked = pose.tracked;
                state.position = GetLocalPosition(node);
                state.rotation = pose.rotation;
                nodeStates.Add(state);
            }
        }

        /// <summary>The name of the device that reports the node with this id ("" when none).</summary>
        public static string GetNodeName(ulong uniqueId)
        {
            if (!XRState.Present) return "";
            foreach (XRNode node in XRState.TrackedNodes)
            {
                if (XRState.NodeId(node) != uniqueId) continue;
                XRDeviceRecord d = XRState.AtNode(node);
                return d == null ? "" : d.name;
            }
            return "";
        }

        public static Vector3 GetLocalPosition(XRNode node)
        {
            if (!XRState.Present) return Vector3.zero;
            if (disablePositionalTracking && XRState.IsHeadNode(node)) return Vector3.zero;
            return XRState.Pose(node).position;
        }

        public static Quaternion GetLocalRotation(XRNode node)
        {
            if (!XRState.Present) return Quaternion.identity;
            return XRState.Pose(node).rotation;
        }

        /// <summary>Counted in EngineHost.XRRecenterCount.</summary>
        public static void Recenter()
        {
            XRState.RecenterCount++;
        }
    }
}
