/*
 * Holds raw mesh arrays plus the mesh's extent along z. Its methods clone, stretch along z,
 * append, copy into preallocated arrays, extract a reindexed subset, and finally push the result
 * into a Unity Mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshData {

    public Vector3[] vertices = new Vector3[0];
    public Vector2[] uv = new Vector2[0];
    public int[] triangles = new int[0];
    public float length;

    public MeshData Clone() {
        return new MeshData() {
            vertices = (Vector3[])vertices.Clone(),
            uv = (Vector2[])uv.Clone(),
            triangles = (int[])triangles.Clone(),
            length = length
        };
    }

    /// <summary>
    /// Each z is scaled and then shifted: factor 2 and offset 1 turn z = 3 into 7. The range stops
    /// at the vertex count, and mirror also negates x.
    /// </summary>
    public void Stretch(float factor, float offset, int startIndex, int indexCount, bool mirror = false) {
        for (int i = startIndex; i < Mathf.Min(vertices.Length, startIndex + indexCount); i++) {
            Vector3 p = vertices[i];
            p.z = p.z * factor + offset;
            if (mirror) {
                p.x *= -1;
            }
            vertices[i] = p;
        }
    }

    /// <summary>
    /// m's triangle indices are shifted by the old vertex count: with 4 vertices already present,
    /// m's index 0 becomes 4. Length is then recomputed over the combined vertices.
    /// </summary>
    public void Expand(MeshData m) {
        int offset = vertices.Length;

        Vector3[] tmp = new Vector3[vertices.Length + m.vertices.Length];
        vertices.CopyTo(tmp, 0);
        m.vertices.CopyTo(tmp, vertices.Length);
        vertices = tmp;

        Vector2[] tmp2 = new Vector2[uv.Length + m.uv.Length];
        uv.CopyTo(tmp2, 0);
        m.uv.CopyTo(tmp2, uv.Length);
        uv = tmp2;

        List<int> triangleList = new List<int>();
        triangleList.AddRange(triangles);

        foreach (int triangle in m.triangles) {
            triangleList.Add(triangle + offset);
        }

        triangles = triangleList.ToArray();
        ComputeLength();
    }

    /// <summary>
    /// Writes into the existing arrays, so the caller must have sized them to hold m at vIndex and
    /// fIndex. invertWinding swaps the second and third index of each triangle.
    /// </summary>
    public void Copy(MeshData m, int vIndex, int fIndex, bool invertWinding = false) {
        m.vertices.CopyTo(vertices, vIndex);
        m.uv.CopyTo(uv, vIndex);
        for (int i = 0; i < m.triangles.Length; i += 3) {
            triangles[i + fIndex] = m.triangles[i] + vIndex;
            if (invertWinding) {
                triangles[i + fIndex + 2] = m.triangles[i + 1] + vIndex;
                triangles[i + fIndex + 1] = m.triangles[i + 2] + vIndex;
            }
            else {
                triangles[i + fIndex + 1] = m.triangles[i + 1] + vIndex;
                triangles[i + fIndex + 2] = m.triangles[i + 2] + vIndex;
            }
        }
    }

    /// <summary>
    /// Vertices are renumbered in order of first use: a subset [5, 2, 5] keeps vertices 5 and 2 and
    /// gives the triangles [0, 1, 0].
    /// </summary>
    public void Extract(List<int> triangleSubset, Vector3[] inVertices, Vector2[] inUv) {
        Dictionary<int, int> dic = new Dictionary<int, int>();
        int index = 0;
        List<Vector3> vertexList = new List<Vector3>();
        List<Vector2> uvList = new List<Vector2>();
        for (int i = 0; i < triangleSubset.Count; i++) {
            if (!dic.ContainsKey(triangleSubset[i])) {
                vertexList.Add(inVertices[triangleSubset[i]]);
                uvList.Add(inUv[triangleSubset[i]]);
                dic[triangleSubset[i]] = index++;
            }
        }

        triangles = new int[triangleSubset.Count];
        for (int i = 0; i < triangleSubset.Count; i++) {
            triangles[i] = dic[triangleSubset[i]];
        }

        vertices = vertexList.ToArray();
        uv = uvList.ToArray();
        ComputeLength();
    }

    public void ComputeLength() {
        // Reads vertices[0], so an empty vertex array throws here, including from Expand and
        // Extract.
        float minZ = vertices[0].z;
        float maxZ = vertices[0].z;
        for (int i = 1; i < vertices.Length; i++) {
            minZ = Mathf.Min(minZ, vertices[i].z);
            maxZ = Mathf.Max(maxZ, vertices[i].z);
        }
        length = maxZ - minZ;
    }

    public void Apply(Mesh m) {
        // Clearing when the vertex count changes drops the old triangles, so the new vertex array
        // is not checked against indices of the previous topology.
        if (m.vertexCount != vertices.Length) {
            m.Clear();
        }
        m.vertices = vertices;
        m.uv = uv;
        m.triangles = triangles;
        m.RecalculateBounds();
        m.RecalculateNormals();
        m.RecalculateTangents();
    }
}
