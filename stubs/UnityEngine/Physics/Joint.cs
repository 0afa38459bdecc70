// Stand-in for UnityEngine.Joint and FixedJoint (Unity engine), written for this project: plain,
// they hold their values and do not constrain the bodies.
namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;
        [SerializeField] private Vector3 m_Anchor;
        [SerializeField] private bool m_EnableCollision;

        public Rigidbody connectedBody
        {
            get { return m_ConnectedBody; }
            set { m_ConnectedBody = value; }
        }

        public Vector3 anchor
        {
            get { return m_Anchor; }
            set { m_Anchor = value; }
        }

        public bool enableCollision
        {
            get { return m_EnableCollision; }
            set { m_EnableCollision = value; }
        }
    }

    public class FixedJoint : Joint
    {
    }
}
