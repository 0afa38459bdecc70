/*
 * Tests LineTools.Render. It turns points and strip starts into a mesh with line topology, and
 * gives every render with the same colour one shared material. When passed an existing object, it
 * rebuilds that object's mesh in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LineToolsTests : GameTest
{
    static List<Vector3> Points(int count)
    {
        // The points zig-zag between y 0 and 1 along x. For example, six points span x 0..5.
        return Enumerable.Range(0, count).Select(i => new Vector3(i, i % 2, 0)).ToList();
    }

    [Fact]
    public void StripsBecomeALineMeshWithAMaterialPerColour()
    {
        LineTools.lineMaterialTemplate = new Material(Shader.Find("Unlit/Color"));
        Color teal = new Color(0f, 0.5f, 0.5f);

        // Strip starts 0 and 3 split six points into 0-1-2 and 3-4-5. With the last argument true,
        // the pair 0, 5 follows the strip segments.
        GameObject go = LineTools.Render(null, Points(6), new List<int> { 0, 3 }, teal, true);

        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
        Assert.Equal(new[] { 0, 1, 1, 2, 3, 4, 4, 5, 0, 5 }, mesh.GetIndices(0));
        // Centre (2.5, 0.5) and size (5, 1) enclose x 0..5 and y 0..1.
        Assert.Equal(new Bounds(new Vector3(2.5f, 0.5f, 0), new Vector3(5, 1, 0)), mesh.bounds);
        Material material = go.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(teal, material.color);
        Assert.Same(material, LineTools.Render(new GameObject(), Points(2), null, teal, false).GetComponent<MeshRenderer>().sharedMaterial);

        LineTools.Render(go, Points(3), null, teal, false); // fewer vertices than the old indices reach
        // The indices are rebuilt for the three points, and nothing is logged about stale indices.
        Assert.Equal(new[] { 0, 1, 1, 2 }, mesh.GetIndices(0));
        Assert.Equal(3, mesh.vertexCount);
        Assert.Empty(EngineHost.Errors);
    }
}
