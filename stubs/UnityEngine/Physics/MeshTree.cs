// Part of the stand-in for Unity's physics, written for this project: a mesh's triangles in the
// mesh's own space with a bounding-volume tree over them, built once per change of the mesh and
// shared by every mesh collider that uses it; queries come in transformed to mesh space.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class MeshTree
    {
        private struct Node
        {
            public Vector3 min;
            public Vector3 max;
            public int left;
            public int right;
            public int start;
            public int count;
        }

        private const int LeafSize = 4;

        internal readonly Vector3[] vertices;
        internal readonly int[] triangles;
        internal readonly Vector2[] uv;
        internal readonly Bounds bounds;
        private readonly int[] m_Order;
        private readonly Vector3[] m_Centroid;
        private readonly Vector3[] m_Min;
        private readonly Vector3[] m_Max;
        private readonly List<Node> m_Nodes = new List<Node>();

        internal MeshTree(Mesh mesh)
        {
            vertices = mesh.m_Vertices;
            triangles = mesh.TriangleIndices();
            uv = mesh.Channel(0);
            int count = triangles.Length / 3;
            m_Centroid = new Vector3[count];
            m_Min = new Vector3[count];
            m_Max = new Vector3[count];
            List<int> valid = new List<int>(count);
            for (int t = 0; t < count; t++)
            {
                int i0 = triangles[t * 3];
                int i1 = triangles[t * 3 + 1];
                int i2 = triangles[t * 3 + 2];
                if (i0 < 0 || i1 < 0 || i2 < 0 || i0 >= vertices.Length || i1 >= vertices.Length || i2 >= vertices.Length) continue;
                Vector3 a = vertices[i0];
                Vector3 b = vertices[i1];
                Vector3 c = vertices[i2];
                m_Centroid[t] = (a + b + c) / 3f;
                m_Min[t] = Vector3.Min(a, Vector3.Min(b, c));
                m_Max[t] = Vector3.Max(a, Vector3.Max(b, c));
                valid.Add(t);
            }
            m_Order = valid.ToArray();
            if (m_Order.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Build(0, m_Order.Length);
            Bounds bb = new Bounds();
            bb.SetMinMax(m_Nodes[0].min, m_Nodes[0].max);
            bounds = bb;
        }

        internal bool IsEmpty { get { return m_Order.Length == 0; } }

        private int Build(int start, int count)
        {
            Vector3 mn = Vector3.positiveInfinity;
            Vector3 mx = Vector3.negativeInfinity;
            Vector3 cmn = Vector3.positiveInfinity;
            Vector3 cmx = Vector3.negativeInfinity;
            for (int i = start; i < start + count; i++)
            {
                int t = m_Order[i];
                mn = Vector3.Min(mn, m_Min[t]);
                mx = Vector3.Max(mx, m_Max[t]);
                cmn = Vector3.Min(cmn, m_Centroid[t]);
                cmx = Vector3.Max(cmx, m_Centroid[t]);
            }
            int index = m_Nodes.Count;
            m_Nodes.Add(new Node { min = mn, max = mx, left = -1, right = -1, start = start, count = count });
            if (count <= LeafSize) return index;
            Vector3 ext = cmx - cmn;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            if (ext[axis] <= 0f) return index;
            // split at the middle of the centroids along the longest axis
            float mid = (cmn[axis] + cmx[axis]) * 0.5f;
            int lo = start;
            int hi = start + count - 1;
            while (lo <= hi)
            {
                if (m_Centroid[m_Order[lo]][axis] < mid)
                {
                    lo++;
                }
                else
                {
                    int tmp = m_Order[lo];
                    m_Order[lo] = m_Order[hi];
                    m_Order[hi] = tmp;
                    hi--;
                }
            }
            int half = lo - start;
            if (half == 0 || half == count) half = count / 2;
            int left = Build(start, half);
            int right = Build(start + half, count - half);
            Node n = m_Nodes[index];
            n.left = left;
            n.right = right;
            m_Nodes[index] = n;
            return index;
        }

        internal void Triangle(int index, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            a = vertices[triangles[index * 3]];
            b = vertices[triangles[index * 3 + 1]];
            c = vertices[triangles[index * 3 + 2]];
        }

        private static bool RayBox(Vector3 o, Vector3 inv, Vector3 mn, Vector3 mx, float maxT)
        {
            float t0 = 0f;
            float t1 = maxT;
            for (int i = 0; i < 3; i++)
            {
                float a = (mn[i] - o[i]) * inv[i];
                float b = (mx[i] - o[i]) * inv[i];
                if (float.IsNaN(a) || float.IsNaN(b))
                {
                    // no motion on this axis: inside the slab or not at all
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                if (a > b)
                {
                    float tmp = a;
                    a = b;
                    b = tmp;
                }
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            return true;
        }

        /// <summary>
        /// Nearest front-facing triangle along o + d * t for t up to maxT (d need not be unit
        /// length). mirrored swaps the front side, for a transform with a negative determinant.
        /// </summary>
        internal bool Raycast(Vector3 o, Vector3 d, float maxT, bool mirrored, out float t, out int triangle, out float u, out float v)
        {
            t = 0f;
            triangle = -1;
            u = 0f;
            v = 0f;
            if (m_Nodes.Count == 0) return false;
            Vector3 inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            Vector3 pad = (bounds.size + Vector3.one) * 1e-5f;
            float best = maxT;
            bool found = false;
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node n = m_Nodes[stack.Pop()];
                if (!RayBox(o, inv, n.min - pad, n.max + pad, best)) continue;
                if (n.left >= 0)
                {
                    stack.Push(n.left);
                    stack.Push(n.right);
                    continue;
                }
                for (int i = n.start; i < n.start + n.count; i++)
                {
                    int tri = m_Order[i];
                    Vector3 a;
                    Vector3 b;
                    Vector3 c;
                    Triangle(tri, out a, out b, out c);
                    if (mirrored)
                    {
                        Vector3 swap = b;
                        b = c;
                        c = swap;
                    }
                    float tt;
                    float tu;
                    float tv;
                    if (PhysicsGeometry.RayTriangle(o, d, a, b, c, true, out tt, out tu, out tv) && tt <= best)
                    {
                        best = tt;
                        found = true;
                        triangle = tri;
                        // weights of the original b and c
                        u = mirrored ? tv : tu;
                        v = mirrored ? tu : tv;
                    }
                }
            }
            t = best;
            return found;
        }

        /// <summary>The triangles whose bounds meet the box (in mesh space).</summary>
        internal void Query(Bounds box, List<int> result)
        {
            result.Clear();
            if (m_Nodes.Count == 0) return;
            Vector3 qmn = box.min;
            Vector3 qmx = box.max;
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node n = m_Nodes[stack.Pop()];
                if (n.min.x > qmx.x || n.max.x < qmn.x || n.min.y > qmx.y || n.max.y < qmn.y || n.min.z > qmx.z || n.max.z < qmn.z) continue;
                if (n.left >= 0)
                {
                    stack.Push(n.left);
                    stack.Push(n.right);
                    continue;
                }
                for (int i = n.start; i < n.start + n.count; i++) result.Add(m_Order[i]);
            }
        }
    }
}
