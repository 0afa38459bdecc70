// Stand-in for UnityEngine.CapsuleCollider (Unity engine), written for this project: a capsule
// from center, radius, height and direction (0 X, 1 Y, 2 Z) in local space; the height follows
// the scale along its axis and the radius the larger of the two others. A new one on an object
// with a mesh fits the mesh bounds, as the engine does.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;
        private bool m_Fitted;

        public Vector3 center
        {
            get { Fit(); return m_Center; }
            set { Fit(); m_Center = value; }
        }

        public float radius
        {
            get { Fit(); return m_Radius; }
            set { Fit(); m_Radius = value; }
        }

        public float height
        {
            get { Fit(); return m_Height; }
            set { Fit(); m_Height = value; }
        }

        private void Fit()
        {
            if (m_Fitted || m_GameObject == null) return;
            m_Fitted = true;
            Bounds b;
            if (m_Center != Vector3.zero || m_Radius != 0.5f || m_Height != 2f || m_Direction != 1 || !MeshBounds(out b)) return;
            Vector3 e = b.extents;
            int axis = e.x > e.y && e.x > e.z ? 0 : e.z > e.y ? 2 : 1;
            m_Center = b.center;
            m_Direction = axis;
            m_Height = e[axis] * 2f;
            m_Radius = Mathf.Max(e[(axis + 1) % 3], e[(axis + 2) % 3]);
        }

        internal override bool GetShape(out PhysicsShape shape)
        {
            Fit();
            Transform t = transform;
            Vector3 s = t.lossyScale;
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            Vector3 local = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            float radiusScale = Mathf.Max(Mathf.Abs(s[(axis + 1) % 3]), Mathf.Abs(s[(axis + 2) % 3]));
            float r = Mathf.Abs(m_Radius) * radiusScale;
            float h = Mathf.Max(Mathf.Abs(m_Height * s[axis]), 2f * r);
            Vector3 c = t.TransformPoint(m_Center);
            Vector3 dir = t.rotation * local;
            float half = h * 0.5f - r;
            shape = PhysicsShape.Capsule(c - dir * half, c + dir * half, r);
            return true;
        }
    }
}
