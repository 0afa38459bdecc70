/*
 * Turns a mesh of flat quads into a crowd mesh of upright character billboards. Create reads the
 * source mesh and pairs its triangles into quads with FindQuads. Build then lays rows of upright
 * quads across each one, taking one row from every remaining quad per pass. UV channel 0 holds a
 * random start plus a character count along X, and UV channel 1 gives each billboard its own thin
 * Y band. In the editor, OnValidate rebuilds on each change unless originalMesh asks for the
 * source mesh back.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrowdGenerator : MonoBehaviour
{
    public float spacing = 1.5f;
    public bool originalMesh;
    public Vector2 characterSize = new Vector2(1.0f, 2.0f);
    public Vector2Int imageCount = new Vector2Int(50, 12);
    [SerializeField]
    private Mesh _src;
    [SerializeField]
    private Mesh _generated;

    private void OnValidate()
    {
        // Skipped in play mode, where Awake builds only when no generated mesh was serialized.
        if (Application.isPlaying)
        {
            return;
        }
        if (originalMesh && _src != null)
        {
            if (_generated != null)
            {
                DestroyImmediate(_generated);
            }
            GetComponent<MeshFilter>().sharedMesh = _src;
        }
        else
        {
            Create();
        }
    }

    private void Awake()
    {
        if (_generated == null)
        {
            Create();
        }
    }

    public void Create()
    {
        Debug.Log("CreatePeopleMesh");
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            Debug.LogError("No mesh for crowd generator");
            return;
        }

        if (_src == null)
        {
            // The first mesh found on the filter becomes the source and stays serialized, so later
            // rebuilds start from it and not from the generated mesh.
            _src = meshFilter.sharedMesh;
        }

        int[] tris = _src.triangles;
        List<Quad> quads = Quad.FindQuads(_src.vertices, tris, spacing);
        if (quads.Count == 0)
        {
            Debug.LogError("No quads found in mesh");
        }

        Build(quads, meshFilter);
        originalMesh = false;
    }

    private void Build(List<Quad> quads, MeshFilter meshFilter)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> mainUV = new List<Vector2>();
        List<Vector2> colorUV = new List<Vector2>();
        List<int> indices = new List<int>();
        bool flip = false;
        while (quads.Count > 0)
        {
            for (int i = 0; i < quads.Count; i++)
            {
                Quad q = quads[i];
                int first = vertices.Count;
                // AddRow appends four vertices in the order bottom-left, top-left, top-right,
                // bottom-right, which the UVs and the two triangles below follow.
                float w = q.AddRow(vertices, characterSize);
                // With int arguments Random.Range excludes the maximum, so the start is a whole
                // number from 0 to imageCount.y - 1.
                float start = Random.Range(0, imageCount.y);
                mainUV.Add(new Vector2(start, 0f));
                mainUV.Add(new Vector2(start, 1f));
                mainUV.Add(new Vector2(start + w, 1f));
                mainUV.Add(new Vector2(start + w, 0f));
                indices.Add(first);
                indices.Add(first + 1);
                indices.Add(first + 2);
                indices.Add(first);
                indices.Add(first + 2);
                indices.Add(first + 3);
                // remainingRowCount reaches -1 only after rowCount + 1 rows, because both the far
                // and near edges get a row. The i-- keeps the loop on the quad that slides into
                // this slot.
                if (q.remainingRowCount < 0)
                {
                    quads.RemoveAt(i);
                    i--;
                }
            }
            flip = !flip;
        }

        // Each billboard has four vertices, so quadCount is the billboard total and each gets a Y
        // band of 1/quadCount. For example, 200 billboards give bands 0.005 tall and 0.02 wide.
        int quadCount = vertices.Count / 4;
        float t = 1f / quadCount;
        float py = 0f;
        for (int i = 0; i < quadCount; i++)
        {
            colorUV.Add(new Vector2(0, py));
            colorUV.Add(new Vector2(0, py + t));
            colorUV.Add(new Vector2(0.02f, py + t));
            colorUV.Add(new Vector2(0.02f, py));
            py += t;
        }

        if (_generated == null)
        {
            _generated = new Mesh();
        }
        else
        {
            _generated.Clear();
        }
        _generated.SetVertices(vertices);
        _generated.SetUVs(0, mainUV);
        _generated.SetUVs(1, colorUV);
        _generated.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        _generated.RecalculateBounds();
        _generated.RecalculateNormals();
        meshFilter.sharedMesh = _generated;
    }

    /// <summary>
    /// One source quad, with its corners sorted by side and the number of crowd rows it holds.
    /// </summary>
    class Quad
    {
        public Vector3 center;
        public Vector3 up;
        public Vector3 right;
        public Vector3 forward;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomLeft;
        public Vector3 bottomRight;
        public float spacing;
        public int rowCount;
        public int remainingRowCount;

        public Quad(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float spacing)
        {
            // The normal is flipped when needed so up has positive Y, whatever the winding of the
            // triangle.
            up = Vector3.Cross(v2 - v1, v3 - v1).normalized;
            if (up.y < 0)
            {
                up = -up;
            }
            center = (v1 + v2 + v3 + v4) / 4f;
            // right is horizontal and runs across the slope. For a flat horizontal quad the cross
            // product is zero, so world right is used instead.
            right = Vector3.Cross(up, Vector3.up).normalized;
            if (right == Vector3.zero)
            {
                right = Vector3.right;
            }
            // forward lies in the quad's plane at right angles to right and, on a sloped quad,
            // points uphill, so dForward separates the far corners from the near ones.
            forward = Vector3.Cross(right, up);
            Vector3[] all = { v1, v2, v3, v4 };
            foreach (var v in all)
            {
                float dRight = Vector3.Dot(v - center, right);
                float dForward = Vector3.Dot(v - center, forward);
                if (dRight > 0)
                {
                    if (dForward > 0)
                    {
                        topRight = v;
                    }
                    else
                    {
                        bottomRight = v;
                    }
                }
                else
                {
                    if (dForward > 0)
                    {
                        topLeft = v;
                    }
                    else
                    {
                        bottomLeft = v;
                    }
                }
            }
            // Rows are about spacing apart along the left edge, clamped to between 2 and 20. For
            // example, a 6-unit edge with spacing 1.5 gives 4.
            rowCount = Mathf.Clamp(Mathf.RoundToInt((topLeft - bottomLeft).magnitude / spacing), 2, 20);
            remainingRowCount = rowCount;
        }

        public float AddRow(List<Vector3> vertices, Vector2 characterSize)
        {
            // The row position runs from the top edge, when remainingRowCount equals rowCount,
            // down to the bottom edge at 0.
            Vector3 v1 = Vector3.Lerp(bottomLeft, topLeft, remainingRowCount * 1f / rowCount);
            Vector3 v2 = Vector3.Lerp(bottomRight, topRight, remainingRowCount * 1f / rowCount);
            vertices.Add(v1);
            vertices.Add(v1 + characterSize.y * Vector3.up);
            vertices.Add(v2 + characterSize.y * Vector3.up);
            vertices.Add(v2);
            remainingRowCount--;
            // Returns the row length in whole characters, which Build adds to the UV start. For
            // example, a 7-unit row with character width 1 gives 7.
            return Mathf.RoundToInt((v2 - v1).magnitude / characterSize.x); ;
        }

        public override string ToString()
        {
            return string.Concat(
                (topRight - topLeft).magnitude, " ", (topLeft - bottomLeft).magnitude, " ", (bottomRight - bottomLeft).magnitude, " ", (topRight - bottomRight).magnitude,
                "/",
                topLeft, " ", bottomLeft, " ", topRight, " ", bottomRight
                );
        }

        /// <summary>
        /// Pairs triangles that share their longest edge into quads. Later copies of a face are
        /// dropped, and once a partner is found the inner loop ends for that face.
        /// </summary>
        public static List<Quad> FindQuads(Vector3[] vertices, int[] triangles, float spacing)
        {
            List<Quad> ret = new List<Quad>();
            List<Face> faces = new List<Face>();
            for (int i = 0; i < triangles.Length; i += 3)
            {
                int v1 = triangles[i];
                int v2 = triangles[i + 1];
                int v3 = triangles[i + 2];
                faces.Add(new Face(v1, v2, v3, vertices[v1], vertices[v2], vertices[v3]));
            }

            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                for (int j = i + 1; j < faces.Count; j++)
                {
                    var f2 = faces[j];
                    if (f.Same(f2))
                    {
                        faces.RemoveAt(j);
                        j--;
                    }
                    else if (f.Match(f2))
                    {
                        // f.p1 and f.p2 are the shared long edge and f2.p3 is the partner's
                        // opposite corner, so the four points are the quad's corners.
                        ret.Add(new Quad(f.p1, f.p2, f.p3, f2.p3, spacing));
                        faces.RemoveAt(j);
                        j = faces.Count;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A triangle reordered so that v1-v2 (p1-p2) is its longest edge and v3 (p3) is the corner
        /// opposite it.
        /// </summary>
        private class Face
        {
            public int v1, v2, v3;
            public Vector3 p1, p2, p3;
            public float longEdge;

            public Face(int v1, int v2, int v3, Vector3 p1, Vector3 p2, Vector3 p3)
            {
                float d1 = (p3 - p2).sqrMagnitude;
                float d2 = (p3 - p1).sqrMagnitude;
                float d3 = (p2 - p1).sqrMagnitude;
                if (d1 > Mathf.Max(d2, d3))
                {
                    longEdge = d1;
                    this.v1 = v2;
                    this.v2 = v3;
                    this.v3 = v1;
                    this.p1 = p2;
                    this.p2 = p3;
                    this.p3 = p1;
                }
                else if (d2 > d3)
                {
                    longEdge = d2;
                    this.v1 = v1;
                    this.v2 = v3;
                    this.v3 = v2;
                    this.p1 = p1;
                    this.p2 = p3;
                    this.p3 = p2;
                }
                else
                {
                    longEdge = d3;
                    this.v1 = v2;
                    this.v2 = v1;
                    this.v3 = v3;
                    this.p1 = p2;
                    this.p2 = p1;
                    this.p3 = p3;
                }
            }

            public bool Match(Face f)
            {
                // Faces match when their long edges share both vertex indices in either direction.
                // They also match when the edges are equally long and their end points coincide
                // within 0.0001 squared distance, which pairs triangles that use separate vertices
                // at the same positions.
                bool ret = f.v1 == this.v1 && f.v2 == this.v2 || f.v2 == this.v1 && f.v1 == this.v2;
                if (ret)
                {
                    return true;
                }
                const float e = 0.0001f;
                if (Mathf.Abs(f.longEdge - longEdge) < e)
                {
                    ret = (Mathf.Max((f.p1 - p1).sqrMagnitude, (f.p2 - p2).sqrMagnitude) < e) || (Mathf.Max((f.p1 - p2).sqrMagnitude, (f.p2 - p1).sqrMagnitude) < e);
                }
                return ret;
            }

            /// <summary>
            /// True when all three reordered corners coincide, in the same order, within 0.0001
            /// squared distance.
            /// </summary>
            public bool Same(Face f)
            {
                const float e = 0.0001f;
                if ((f.p1 - p1).sqrMagnitude > e)
                {
                    return false;
                }
                if ((f.p2 - p2).sqrMagnitude > e)
                {
                    return false;
                }
                return (f.p3 - p3).sqrMagnitude < e;
            }
        }
    }
}
