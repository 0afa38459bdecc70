/*
 * Accumulates closed polygon outlines into one glow mesh. Each AddSurface call adds four vertices
 * per corner, carrying that corner's neighbours in the UV channels and four alpha levels in the
 * vertex colors. It stitches the corner strips into a loop and fans the interior. BuildMesh copies
 * the lists into a new Mesh without clearing them, so a later call also includes everything added
 * before.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlowBuilder
{
	private List<Vector3> vertices = new List<Vector3>();

	private List<Vector3> normals = new List<Vector3>();

	private List<Vector2> uv = new List<Vector2>();

	private List<Vector2> uv2 = new List<Vector2>();

	private List<Vector2> uv3 = new List<Vector2>();

	private List<Color> colors = new List<Color>();

	private List<int> indices = new List<int>();

	/// <summary>
	/// Points lie in the shape's local XY plane. They are mapped to world space, and then into
	/// root's local space when a root is given.
	/// </summary>
	public void AddSurface(GlowShape shape, Transform root)
	{
		List<Vector2> points = shape.Points;
		List<Vector3> worldPoints = new List<Vector3>(points.Count);
		foreach (Vector2 point in points)
		{
			Vector3 world = shape.transform.TransformPoint(point);
			worldPoints.Add((root != null) ? root.InverseTransformPoint(world) : world);
		}
		AddSurface(worldPoints, shape.color);
	}

	/// <summary>
	/// Uses the cube's z = -0.5 face and reverses its corners under mirrored scale. The color is
	/// the texture pixel at the mesh's first UV, or white when there is no texture.
	/// </summary>
	public void AddCube(Transform tr)
	{
		List<Vector3> corners = new List<Vector3>();
		corners.Add(tr.TransformPoint(new Vector3(-0.5f, 0.5f, -0.5f)));
		corners.Add(tr.TransformPoint(new Vector3(0.5f, 0.5f, -0.5f)));
		corners.Add(tr.TransformPoint(new Vector3(0.5f, -0.5f, -0.5f)));
		corners.Add(tr.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)));
		if (tr.lossyScale.x * tr.lossyScale.y * tr.lossyScale.z < 0f)
		{
			corners.Reverse();
		}
		Vector2[] uv = tr.GetComponent<MeshFilter>().sharedMesh.uv;
		Texture2D texture = tr.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
		AddSurface(corners, texture ? texture.GetPixel((int)(uv[0].x * (float)texture.width), (int)(uv[0].y * (float)texture.height)) : Color.white);
	}

	/// <summary>
	/// The normal at each corner is the cross product of its incoming and outgoing edges. The last
	/// point links back to the first.
	/// </summary>
	public void AddSurface(List<Vector3> points, Color color)
	{
		int start = vertices.Count;
		for (int i = 0; i < points.Count; i++)
		{
			Vector3 previous = points[(i + points.Count - 1) % points.Count];
			Vector3 current = points[i];
			Vector3 next = points[(i + 1) % points.Count];
			Vector3 normal = Vector3.Cross(current - previous, next - current).normalized;
			int offset = vertices.Count;
			for (int j = 0; j < 4; j++)
			{
				vertices.Add(current);
				normals.Add(normal);
				// Converting to Vector2 drops z, so uv3 keeps the z of both neighbours.
				uv.Add(previous);
				uv2.Add(next);
				uv3.Add(new Vector2(previous.z, next.z));
			}
			// The four copies of a corner differ only in alpha: 0, 0.25, 0.75 and 0.5, in vertex
			// order.
			Color vertexColor = color;
			vertexColor.a = 0f;
			colors.Add(vertexColor);
			vertexColor.a = 0.25f;
			colors.Add(vertexColor);
			vertexColor.a = 0.75f;
			colors.Add(vertexColor);
			vertexColor.a = 0.5f;
			colors.Add(vertexColor);
			indices.Add(offset);
			indices.Add(offset + 1);
			indices.Add(offset + 2);
			indices.Add(offset);
			indices.Add(offset + 2);
			indices.Add(offset + 3);
			// The last corner joins back to the first corner's copies at start, which closes the
			// strip.
			int nextOffset = ((i == points.Count - 1) ? start : (offset + 4));
			indices.Add(offset);
			indices.Add(offset + 3);
			indices.Add(nextOffset + 1);
			indices.Add(offset);
			indices.Add(nextOffset + 1);
			indices.Add(nextOffset);
		}
		// Fans from copy 0 of the first corner: n corners give n-2 triangles. A quad adds (start,
		// start+4, start+8) and (start, start+8, start+12).
		for (int k = 1; k < points.Count - 1; k++)
		{
			indices.Add(start);
			indices.Add(start + k * 4);
			indices.Add(start + (k + 1) * 4);
		}
	}

	public Mesh BuildMesh()
	{
		Mesh mesh = new Mesh();
		mesh.SetVertices(vertices);
		mesh.SetNormals(normals);
		mesh.SetUVs(0, uv);
		mesh.SetUVs(1, uv2);
		mesh.SetUVs(2, uv3);
		mesh.SetColors(colors);
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		return mesh;
	}
}
