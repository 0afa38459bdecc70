// Stand-in for UnityEngine.Mesh (Unity engine), written for this project: holds vertex data and
// submesh indices and computes bounds, normals, tangents and combined meshes as the engine does.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private const int UVChannels = 8;

        /// <summary>One submesh; never changed once made.</summary>
        private sealed class SubMeshData
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
            public int baseVertex;
        }

        /// <summary>
        /// The mesh's data. A copy of the mesh (Instantiate) shares it: it is never changed in
        /// place, every change makes a new store (holding new arrays for what changed), so copying
        /// a mesh costs nothing.
        /// </summary>
        private sealed class Store : Object
        {
            public Vector3[] vertices = new Vector3[0];
            public Vector3[] normals = new Vector3[0];
            /// <summary>
            /// Unity exposes tangents as a public property. This stub has none, so tangents are set
            /// only by RecalculateTangents, CombineMeshes, Clear or vertex-count resizing.
            /// </summary>
            public Vector4[] tangents = new Vector4[0];
            public Color[] colors = new Color[0];
            public Vector2[][] uvs = NewChannels();
            public SubMeshData[] subMeshes = { new SubMeshData() };
            public Bounds bounds;
            public IndexFormat indexFormat = IndexFormat.UInt16;
            /// <summary>The collision tree of this data, made when a mesh collider first needs it.</summary>
            public MeshTree tree;

            public Store Copy()
            {
                return new Store
                {
                    vertices = vertices,
                    normals = normals,
                    tangents = tangents,
                    colors = colors,
                    uvs = (Vector2[][])uvs.Clone(),
                    subMeshes = (SubMeshData[])subMeshes.Clone(),
                    bounds = bounds,
                    indexFormat = indexFormat
                };
            }
        }

        [SerializeField] private Store m_Store = new Store();

        public Mesh()
        {
        }

        private static Vector2[][] NewChannels()
        {
            Vector2[][] channels = new Vector2[UVChannels][];
            for (int i = 0; i < UVChannels; i++) channels[i] = new Vector2[0];
            return channels;
        }

        /// <summary>A store of this mesh's own to change (see Store).</summary>
        private Store Edit()
        {
            m_Store = m_Store.Copy();
            return m_Store;
        }

        internal Vector3[] m_Vertices { get { return m_Store.vertices; } }

        /// <summary>The triangles with their bounding-volume tree, for mesh colliders (shared by copies).</summary>
        internal MeshTree Tree()
        {
            Store s = m_Store;
            if (s.tree == null) s.tree = new MeshTree(this);
            return s.tree;
        }

        // ---- simple properties ----

        public int vertexCount { get { return m_Store.vertices.Length; } }

        /// <summary>
        /// Always true here. In Unity it is false for a mesh imported with Read/Write disabled.
        /// </summary>
        public bool isReadable { get { return true; } }

        public IndexFormat indexFormat
        {
            get { return m_Store.indexFormat; }
            set { Edit().indexFormat = value; }
        }

        public Bounds bounds
        {
            get { return m_Store.bounds; }
            set { Edit().bounds = value; }
        }

        public int subMeshCount
        {
            get { return m_Store.subMeshes.Length; }
            set
            {
                if (value < 0)
                {
                    Debug.LogError("Mesh.subMeshCount can't be negative.");
                    return;
                }
                Store s = Edit();
                SubMeshData[] list = new SubMeshData[value];
                for (int i = 0; i < value; i++) list[i] = i < s.subMeshes.Length ? s.subMeshes[i] : new SubMeshData();
                s.subMeshes = list;
            }
        }

        // ---- vertex channels ----

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Store.vertices.Clone(); }
            set { SetVertexArray(value == null ? new Vector3[0] : (Vector3[])value.Clone()); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Store.normals.Clone(); }
            set
            {
                Vector3[] checkedValue;
                if (Checked(value, "normals", out checkedValue)) Edit().normals = checkedValue;
            }
        }

        public Color[] colors
        {
            get { return (Color[])m_Store.colors.Clone(); }
            set
            {
                Color[] checkedValue;
                if (Checked(value, "colors", out checkedValue)) Edit().colors = checkedValue;
            }
        }

        /// <summary>
        /// Unity also has the properties uv3 to uv8. Here channels 2 to 7 are reached only through
        /// SetUVs and Channel.
        /// </summary>
        public Vector2[] uv
        {
            get { return Channel(0); }
            set { SetUVs(0, value); }
        }

        public Vector2[] uv2
        {
            get { return Channel(1); }
            set { SetUVs(1, value); }
        }

        internal Vector2[] Channel(int channel)
        {
            return (Vector2[])m_Store.uvs[channel].Clone();
        }

        /// <summary>
        /// No vertex limit is checked here. Unity rejects more than 65535 vertices while
        /// indexFormat is UInt16.
        /// </summary>
        private void SetVertexArray(Vector3[] value)
        {
            if (HighestIndex() >= value.Length)
            {
                Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                return;
            }
            Store s = Edit();
            if (value.Length != s.vertices.Length)
            {
                s.normals = Resized(s.normals, value.Length);
                s.tangents = Resized(s.tangents, value.Length);
                s.colors = Resized(s.colors, value.Length);
                for (int i = 0; i < UVChannels; i++) s.uvs[i] = Resized(s.uvs[i], value.Length);
            }
            s.vertices = value;
            s.bounds = BoundsOf(value);
        }

        private static T[] Resized<T>(T[] channel, int length)
        {
            if (channel.Length == 0) return channel;
            T[] result = (T[])channel.Clone();
            Array.Resize(ref result, length);
            return result;
        }

        /// <summary>A copy of value when it fits the vertex count (or is empty), else an error and false.</summary>
        private bool Checked<T>(T[] value, string name, out T[] result)
        {
            result = null;
            if (value == null || value.Length == 0)
            {
                result = new T[0];
                return true;
            }
            if (value.Length != m_Store.vertices.Length)
            {
                Debug.LogError("Mesh." + name + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            result = (T[])value.Clone();
            return true;
        }

        public void SetVertices(List<Vector3> inVertices) { SetVertexArray(inVertices == null ? new Vector3[0] : inVertices.ToArray()); }

        public void SetNormals(List<Vector3> inNormals) { normals = inNormals == null ? null : inNormals.ToArray(); }

        public void SetColors(List<Color> inColors) { colors = inColors == null ? null : inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs) { SetUVs(channel, uvs == null ? null : uvs.ToArray()); }

        internal void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel < 0 || channel >= UVChannels)
            {
                Debug.LogError("The uv channel index must be between 0 and 7.");
                return;
            }
            Vector2[] checkedValue;
            if (Checked(uvs, "uv" + (channel == 0 ? "" : (channel + 1).ToString()), out checkedValue)) Edit().uvs[channel] = checkedValue;
        }

        // ---- indices ----

        /// <summary>The triangles of every triangle (and quad) submesh, one after the other.</summary>
        public int[] triangles
        {
            get { return TriangleIndices(); }
            set
            {
                if (!CheckIndices(value, MeshTopology.Triangles, 0)) return;
                Store s = Edit();
                s.subMeshes = new[] { new SubMeshData { indices = (int[])value.Clone(), topology = MeshTopology.Triangles } };
                s.bounds = BoundsOf(s.vertices);
            }
        }

        internal int[] TriangleIndices()
        {
            List<int> result = new List<int>();
            foreach (SubMeshData sm in m_Store.subMeshes) AppendTriangles(sm, result);
            return result.ToArray();
        }

        private static void AppendTriangles(SubMeshData sm, List<int> result)
        {
            int[] ix = sm.indices;
            if (sm.topology == MeshTopology.Triangles)
            {
                for (int i = 0; i + 2 < ix.Length; i += 3)
                {
                    result.Add(ix[i] + sm.baseVertex);
                    result.Add(ix[i + 1] + sm.baseVertex);
                    result.Add(ix[i + 2] + sm.baseVertex);
                }
            }
            else if (sm.topology == MeshTopology.Quads)
            {
                for (int i = 0; i + 3 < ix.Length; i += 4)
                {
                    result.Add(ix[i] + sm.baseVertex);
                    result.Add(ix[i + 1] + sm.baseVertex);
                    result.Add(ix[i + 2] + sm.baseVertex);
                    result.Add(ix[i] + sm.baseVertex);
                    result.Add(ix[i + 2] + sm.baseVertex);
                    result.Add(ix[i + 3] + sm.baseVertex);
                }
            }
        }

        public int[] GetTriangles(int submesh)
        {
            SubMeshData[] subs = m_Store.subMeshes;
            if (submesh < 0 || submesh >= subs.Length)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            SubMeshData sm = subs[submesh];
            if (sm.topology != MeshTopology.Triangles && sm.topology != MeshTopology.Quads)
            {
                Debug.LogError("Failed getting triangles. Submesh topology is lines or points.");
                return new int[0];
            }
            List<int> result = new List<int>();
            AppendTriangles(sm, result);
            return result.ToArray();
        }

        public int[] GetIndices(int submesh)
        {
            SubMeshData[] subs = m_Store.subMeshes;
            if (submesh < 0 || submesh >= subs.Length)
            {
                Debug.LogError("Failed getting indices. Submesh index is out of bounds.");
                return new int[0];
            }
            SubMeshData sm = subs[submesh];
            int[] result = new int[sm.indices.Length];
            for (int i = 0; i < result.Length; i++) result[i] = sm.indices[i] + sm.baseVertex;
            return result;
        }

        public MeshTopology GetTopology(int submesh)
        {
            SubMeshData[] subs = m_Store.subMeshes;
            if (submesh < 0 || submesh >= subs.Length)
            {
                Debug.LogError("Failed getting topology. Submesh index is out of bounds.");
                return MeshTopology.Triangles;
            }
            return subs[submesh].topology;
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(indices == null ? null : indices.ToArray(), topology, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_Store.subMeshes.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (indices == null) indices = new int[0];
            if (!CheckIndices(indices, topology, baseVertex)) return;
            Store s = Edit();
            s.subMeshes[submesh] = new SubMeshData { indices = (int[])indices.Clone(), topology = topology, baseVertex = baseVertex };
            if (calculateBounds) s.bounds = BoundsOf(s.vertices);
        }

        private bool CheckIndices(int[] indices, MeshTopology topology, int baseVertex)
        {
            if (indices == null)
            {
                Debug.LogError("Failed setting triangles. The supplied array is null.");
                return false;
            }
            int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " + per + ".");
                return false;
            }
            int count = m_Store.vertices.Length;
            foreach (int i in indices)
            {
                int v = i + baseVertex;
                if (v < 0 || v >= count)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + count);
                    return false;
                }
            }
            return true;
        }

        private int HighestIndex()
        {
            int highest = -1;
            foreach (SubMeshData sm in m_Store.subMeshes)
            {
                foreach (int i in sm.indices) highest = Math.Max(highest, i + sm.baseVertex);
            }
            return highest;
        }

        // ---- whole mesh ----

        public void Clear() { Clear(true); }

        /// <summary>Removes all vertex data and indices; the submesh count stays.</summary>
        internal void Clear(bool keepVertexLayout)
        {
            // keepVertexLayout is ignored in this stub. In Unity, false also resets the vertex
            // attribute layout, and Clear(bool) is public there.
            Store s = Edit();
            s.vertices = new Vector3[0];
            s.normals = new Vector3[0];
            s.tangents = new Vector4[0];
            s.colors = new Color[0];
            s.uvs = NewChannels();
            for (int i = 0; i < s.subMeshes.Length; i++) s.subMeshes[i] = new SubMeshData { topology = s.subMeshes[i].topology };
            s.bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        private static Bounds BoundsOf(Vector3[] points)
        {
            if (points.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 mn = points[0];
            Vector3 mx = points[0];
            foreach (Vector3 v in points)
            {
                mn = Vector3.Min(mn, v);
                mx = Vector3.Max(mx, v);
            }
            Bounds b = new Bounds();
            b.SetMinMax(mn, mx);
            return b;
        }

        public void RecalculateBounds()
        {
            Bounds b = BoundsOf(m_Store.vertices);
            if (b != m_Store.bounds) Edit().bounds = b;
        }

        /// <summary>Each vertex gets the normalised sum of the (area weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] verts = m_Store.vertices;
            Vector3[] n = new Vector3[verts.Length];
            int[] tris = TriangleIndices();
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i];
                int b = tris[i + 1];
                int c = tris[i + 2];
                Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            Edit().normals = n;
        }

        /// <summary>Tangents from the first uv channel and the normals; w holds the handedness.</summary>
        public void RecalculateTangents()
        {
            Vector3[] verts = m_Store.vertices;
            Vector3[] normals = m_Store.normals;
            Vector2[] uvs = m_Store.uvs[0];
            int count = verts.Length;
            if (uvs.Length != count || normals.Length != count)
            {
                Edit().tangents = new Vector4[count];
                return;
            }
            Vector3[] tan = new Vector3[count];
            Vector3[] bitan = new Vector3[count];
            int[] tris = TriangleIndices();
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i];
                int b = tris[i + 1];
                int c = tris[i + 2];
                Vector3 e1 = verts[b] - verts[a];
                Vector3 e2 = verts[c] - verts[a];
                Vector2 d1 = uvs[b] - uvs[a];
                Vector2 d2 = uvs[c] - uvs[a];
                float det = d1.x * d2.y - d2.x * d1.y;
                if (MathF.Abs(det) < 1e-12f) continue;
                float r = 1f / det;
                Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
                tan[a] += sdir;
                tan[b] += sdir;
                tan[c] += sdir;
                bitan[a] += tdir;
                bitan[b] += tdir;
                bitan[c] += tdir;
            }
            Vector4[] result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = normals[i];
                Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bitan[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            Edit().tangents = result;
        }

        /// <summary>
        /// Replaces this mesh with the given parts: all vertices of each part's mesh (moved by its
        /// matrix when useMatrices) and the indices of its submesh; one submesh in all when
        /// mergeSubMeshes, else one per part.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            // hasLightmapData is ignored here. In Unity, true makes each part's lightmap UVs be
            // moved by its lightmapScaleOffset.
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector4> tans = new List<Vector4>();
            List<Color> cols = new List<Color>();
            List<Vector2>[] uvs = new List<Vector2>[UVChannels];
            for (int i = 0; i < UVChannels; i++) uvs[i] = new List<Vector2>();
            bool hasNormals = false;
            bool hasTangents = false;
            bool hasColors = false;
            bool[] hasUV = new bool[UVChannels];
            List<int[]> parts = new List<int[]>();
            for (int p = 0; p < combine.Length; p++)
            {
                Mesh m = combine[p].mesh;
                if (m == null)
                {
                    Debug.LogError("Combine mesh instance " + p + " is null.");
                    continue;
                }
                Store ms = m.m_Store;
                hasNormals |= ms.normals.Length > 0;
                hasTangents |= ms.tangents.Length > 0;
                hasColors |= ms.colors.Length > 0;
                for (int c = 0; c < UVChannels; c++) hasUV[c] |= ms.uvs[c].Length > 0;
            }
            for (int p = 0; p < combine.Length; p++)
            {
                Mesh m = combine[p].mesh;
                if (m == null) continue;
                Store ms = m.m_Store;
                int offset = verts.Count;
                Matrix4x4 mat = combine[p].transform;
                Matrix4x4 normalMat = mat.inverse.transpose;
                int n = ms.vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(useMatrices ? mat.MultiplyPoint3x4(ms.vertices[i]) : ms.vertices[i]);
                    if (hasNormals)
                    {
                        Vector3 nv = ms.normals.Length == n ? ms.normals[i] : Vector3.zero;
                        norms.Add(useMatrices ? normalMat.MultiplyVector(nv).normalized : nv);
                    }
                    if (hasTangents)
                    {
                        Vector4 tv = ms.tangents.Length == n ? ms.tangents[i] : Vector4.zero;
                        if (useMatrices)
                        {
                            Vector3 t3 = mat.MultiplyVector(new Vector3(tv.x, tv.y, tv.z)).normalized;
                            tv = new Vector4(t3.x, t3.y, t3.z, tv.w);
                        }
                        tans.Add(tv);
                    }
                    if (hasColors) cols.Add(ms.colors.Length == n ? ms.colors[i] : Color.white);
                    for (int c = 0; c < UVChannels; c++)
                    {
                        if (hasUV[c]) uvs[c].Add(ms.uvs[c].Length == n ? ms.uvs[c][i] : Vector2.zero);
                    }
                }
                int sub = combine[p].subMeshIndex;
                bool valid = sub >= 0 && sub < ms.subMeshes.Length;
                int[] ix = valid ? m.GetIndices(sub) : new int[0];
                if (valid && ms.subMeshes[sub].topology == MeshTopology.Quads)
                {
                    List<int> tri = new List<int>();
                    AppendTriangles(new SubMeshData { indices = ix, topology = MeshTopology.Quads }, tri);
                    ix = tri.ToArray();
                }
                for (int i = 0; i < ix.Length; i++) ix[i] += offset;
                parts.Add(ix);
            }
            Store s = Edit();
            s.vertices = verts.ToArray();
            s.normals = norms.ToArray();
            s.tangents = tans.ToArray();
            s.colors = cols.ToArray();
            for (int c = 0; c < UVChannels; c++) s.uvs[c] = uvs[c].ToArray();
            if (mergeSubMeshes)
            {
                List<int> all = new List<int>();
                foreach (int[] part in parts) all.AddRange(part);
                s.subMeshes = new[] { new SubMeshData { indices = all.ToArray() } };
            }
            else
            {
                SubMeshData[] list = new SubMeshData[parts.Count];
                for (int i = 0; i < parts.Count; i++) list[i] = new SubMeshData { indices = parts[i] };
                s.subMeshes = list;
            }
            s.bounds = BoundsOf(s.vertices);
        }
    }
}
