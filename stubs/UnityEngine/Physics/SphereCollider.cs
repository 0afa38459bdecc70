// Stand-in for UnityEngine.SphereCollider (Unity engine), written for this project: a sphere from
// center and radius in local space; the radius grows with the largest axis of the Transform's
// scale. A new one on an object with a mesh fits the mesh bounds, as the engine does.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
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

        private void Fit()
        {
            if (m_Fitted || m_GameObject == null) return;
            m_Fitted = true;
            Bounds b;
            if (m_Center != Vector3.zero || m_Radius != 0.5f || !MeshBounds(out b)) return;
            m_Center = b.center;
            m_Radius = MaxAbs(b.extents);
        }

        internal override bool GetShape(out PhysicsShape shape)
        {
            Fit();
            Transform t = transform;
            shape = PhysicsShape.Sphere(t.TransformPoint(m_Center), Mathf.Abs(m_Radius) * MaxAbs(t.lossyScale));
            return true;
        }
    }
}
