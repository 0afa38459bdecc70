// Stand-in for UnityEngine.XR.XRNodeState (Unity engine), written for this project: one tracked
// node, as InputTracking.GetNodeStates reports it.
namespace UnityEngine.XR
{
    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public ulong uniqueID { get; set; }
        public bool tracked { get; set; }
    }
}
