/*
 * Builds or updates a GameObject whose mesh draws line segments between given vertices. It gives
 * the object a material of the requested colour, cloned once per colour from a shared template and
 * reused afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
public static class LineTools
{
    public static Material lineMaterialTemplate;
    static Dictionary<Color, Material> lineColors;
    public static GameObject Render(GameObject go, List<Vector3> vertices, List<int> lineStarts, Color color, bool close, int width = 1)
    {
        List<int> indices = new List<int>();
        if (lineStarts == null || lineStarts.Count == 0)
        {
            // With no line starts all vertices form one polyline: 4 vertices give index pairs
            // (0,1), (1,2), (2,3).
            for (int i = 0; i < vertices.Count-1; i++)
            {
                indices.Add(i);
                indices.Add(i + 1);
            }
        }
		else
        {
            for (int l = 0; l < lineStarts.Count; l++)
            {
                int start = lineStarts[l];
                // Each strip ends just before the next start, and the last one at the final
                // vertex: starts [0,3] with 6 vertices give (0,1),(1,2) and (3,4),(4,5).
                int end = l < lineStarts.Count - 1 ? lineStarts[l + 1] - 1 : vertices.Count - 1;

                for (var i = start; i < end; i++)
                {
                    indices.Add(i);
                    indices.Add(i + 1);
                }
            }
        }
        if (close)
        {
            // Closing joins the first and last vertex of the whole list, not of each strip.
            indices.Add(0);
            indices.Add(vertices.Count - 1);
        }

        if (go == null)
        {
            go = new GameObject();
        }

        if (go.GetComponent<MeshFilter>() == null)
        {
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = new Mesh();
        }
        if (go.GetComponent<MeshRenderer>() == null)
        {
            go.AddComponent<MeshRenderer>();
        }
        MeshRenderer renderer = go.GetComponent<MeshRenderer>();
        Material tempMat;

        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;

		// Clearing drops old indices that could point past a smaller new vertex list.
		if(mesh.vertexCount!=vertices.Count)
        {
            mesh.Clear();
        }
		
		mesh.SetVertices(vertices);
        mesh.SetIndices(indices, MeshTopology.Lines, 0, true);
        mesh.RecalculateBounds();

        if(lineColors==null)
        {
            lineColors = new Dictionary<Color,Material>();
        }

        if (!lineColors.TryGetValue(color, out tempMat))
        {
            // lineMaterialTemplate must be set before a new colour is first drawn.
            tempMat = GameObject.Instantiate(lineMaterialTemplate);
            lineColors[color]=tempMat;
            tempMat.color = color;
        }

        renderer.sharedMaterial = tempMat;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        return go;
    }

}
