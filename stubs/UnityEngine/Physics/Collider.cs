// Stand-in for UnityEngine.Collider (Unity engine), written for this project: the base of the
// colliders; gives its world shape to the physics queries and computes bounds, closest points
// and its own raycast from the Transform's world pose and scale.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public Collider()
        {
            Physics.Register(this);
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        internal bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = (Rigidbody)t.gameObject.GetComponent(typeof(Rigidbody));
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned bounds; empty when the collider is disabled or inactive.</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape;
                if (!IsLive || !GetShape(out shape)) return new Bounds(Vector3.zero, Vector3.zero);
                return shape.Bounds();
            }
        }

        /// <summary>Enabled, not destroyed, on an active object in a scene.</summary>
        internal bool IsLive
        {
            get
            {
                return m_Enabled && !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && m_GameObject.activeInHierarchy;
            }
        }

        /// <summary>The collider's shape in world space; false when it has none (e.g. no mesh).</summary>
        internal virtual bool GetShape(out PhysicsShape shape)
        {
            shape = default(PhysicsShape);
            return false;
        }

        /// <summary>The mesh bounds of a MeshFilter on the same object, used to fit a new collider.</summary>
        internal bool MeshBounds(out Bounds localBounds)
        {
            localBounds = default(Bounds);
            if (m_GameObject == null) return false;
            MeshFilter mf = (MeshFilter)m_GameObject.GetComponent(typeof(MeshFilter));
            if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount == 0) return false;
            localBounds = mf.sharedMesh.bounds;
            return true;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }
    }
}
