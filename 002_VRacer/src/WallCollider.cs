using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wall collider mesh gathered while furniture ranges are laid along a track: vertices in world
/// space and triangle indices into them. Build bakes it into one object with a MeshCollider.
/// </summary>
public class WallCollider
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<int> triangles = new List<int>();

    /// <summary>
    /// Makes a "WallCollider" object under root on the given layer holding the mesh, in root's
    /// space, as a MeshCollider and as a hidden renderer with the given material (its MeshFilter
    /// lets the furniture cleanup free the mesh). Nothing is made when no wall was gathered.
    /// </summary>
    public void Build(Transform root, Material material, int layer)
    {
        if (vertices.Count == 0 || triangles.Count == 0)
            return;

        GameObject wall = new GameObject("WallCollider");
        wall.layer = layer;
        Transform t = wall.transform;
        t.SetParent(root, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;

        List<Vector3> localVertices = new List<Vector3>(vertices.Count);
        foreach (Vector3 v in vertices)
            localVertices.Add(t.InverseTransformPoint(v));

        Mesh mesh = new Mesh();
        mesh.name = "WallCollider";
        mesh.SetVertices(localVertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        wall.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer meshRenderer = wall.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;
        meshRenderer.enabled = false;
        wall.AddComponent<MeshCollider>().sharedMesh = mesh;
    }
}
