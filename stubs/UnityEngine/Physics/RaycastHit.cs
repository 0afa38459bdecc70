// Stand-in for UnityEngine.RaycastHit (Unity engine), written for this project: what a physics
// query hit - point, normal, distance, collider, and on mesh colliders the triangle, its
// barycentric coordinate and the texture coordinates there.
namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;
        private int m_TriangleIndex;
        private Vector3 m_Barycentric;
        private Vector2 m_UV;

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public Vector3 barycentricCoordinate
        {
            get { return m_Barycentric; }
            set { m_Barycentric = value; }
        }

        public Collider collider { get { return m_Collider; } }

        /// <summary>The triangle hit on a mesh collider (an index into mesh.triangles / 3), else -1.</summary>
        public int triangleIndex { get { return m_TriangleIndex; } }

        /// <summary>The uv at the hit point on a mesh collider, else zero.</summary>
        public Vector2 textureCoord { get { return m_UV; } }

        internal static RaycastHit Make(Collider collider, in PhysicsShape shape, in ShapeHit h)
        {
            RaycastHit hit = new RaycastHit();
            hit.m_Point = h.point;
            hit.m_Normal = h.normal;
            hit.m_Distance = h.distance;
            hit.m_Collider = collider;
            hit.m_TriangleIndex = h.triangle;
            if (h.triangle >= 0 && shape.tree != null)
            {
                hit.m_Barycentric = h.barycentric;
                hit.m_UV = Interpolate(shape.tree, shape.tree.uv, h.triangle, h.barycentric);
            }
            return hit;
        }

        private static Vector2 Interpolate(MeshTree mesh, Vector2[] uv, int triangle, Vector3 bary)
        {
            if (uv == null || uv.Length != mesh.vertices.Length) return Vector2.zero;
            int[] t = mesh.triangles;
            return uv[t[triangle * 3]] * bary.x + uv[t[triangle * 3 + 1]] * bary.y + uv[t[triangle * 3 + 2]] * bary.z;
        }
    }
}
