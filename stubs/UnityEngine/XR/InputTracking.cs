// Stand-in for UnityEngine.XR.InputTracking (Unity engine), written for this project: the poses of the
// tracked nodes of the simulated devices, at rest (zero and identity) until the host moves them.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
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
            return XRState.Pose(node).position;
        }

        public static Quaternion GetLocalRotation(XRNode node)
        {
            if (!XRState.Present) return Quaternion.identity;
            return XRState.Pose(node).rotation;
        }

        /// <summary>The simulated devices are placed by the host: nothing to recenter.</summary>
        public static void Recenter()
        {
        }
    }
}
