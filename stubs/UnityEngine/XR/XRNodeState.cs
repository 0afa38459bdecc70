// Stand-in for UnityEngine.XR.XRNodeState (Unity engine), written for this project: the tracked pose
// of one node, as InputTracking.GetNodeStates reports it.
namespace UnityEngine.XR
{
    public struct XRNodeState
    {
        private Vector3 m_Position;
        private Quaternion m_Rotation;

        public XRNode nodeType { get; set; }
        public ulong uniqueID { get; set; }
        public bool tracked { get; set; }

        public Vector3 position { set { m_Position = value; } }
        public Quaternion rotation { set { m_Rotation = value; } }

        public bool TryGetPosition(out Vector3 position)
        {
            position = tracked ? m_Position : Vector3.zero;
            return tracked;
        }

        public bool TryGetRotation(out Quaternion rotation)
        {
            rotation = tracked ? m_Rotation : Quaternion.identity;
            return tracked;
        }
    }
}
