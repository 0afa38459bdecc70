// Stand-in for UnityEngine.BoxCollider (Unity engine), written for this project: an oriented box
// from center and size in local space, turned and scaled by the Transform. A new one on an object
// with a mesh fits the mesh bounds, as the engine does when the component is added.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        private bool m_Fitted;

        public Vector3 center
        {
            get { Fit(); return m_Center; }
            set { Fit(); m_Center = value; }
        }

        public Vector3 size
        {
            get { Fit(); return m_Size; }
            set { Fit(); m_Size = value; }
        }

        /// <summary>Sizes the box to the mesh the first time it is used, unless it was given other values.</summary>
        private void Fit()
        {
            if (m_Fitted || m_GameObject == null) return;
            m_Fitted = true;
            Bounds b;
            if (m_Center != Vector3.zero || m_Size != Vector3.one || !MeshBounds(out b)) return;
            m_Center = b.center;
            m_Size = b.size;
        }

        internal override bool GetShape(out PhysicsShape shape)
        {
            Fit();
            Transform t = transform;
            Quaternion rot = t.rotation;
            Vector3 s = t.lossyScale;
            Vector3 half = new Vector3(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y), Mathf.Abs(m_Size.z * s.z)) * 0.5f;
            Obb box = new Obb
            {
                center = t.TransformPoint(m_Center),
                ax = rot * Vector3.right,
                ay = rot * Vector3.up,
                az = rot * Vector3.forward,
                half = half
            };
            shape = PhysicsShape.Box(box);
            return true;
        }
    }
}
