/*
 * Builds one combined glow mesh from the glow sources under this object and places it on a new
 * GameObject. Process runs in Awake or from the Rebuild context menu. It feeds either quads
 * recovered from child meshes or GlowAxis surfaces into a shared GlowBuilder, and then adds any
 * child GlowShape outlines. FinalizeMeshQuadsGlow turns what was collected into a mesh with this
 * object's material and layer, then drops the builder. OnDestroy removes that glow object together
 * with its generated mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildGlow : MonoBehaviour
{
	public enum Type
	{
		Quad,
		GlowAxis
	}

	[Header("General Settings")]
	public Type source = Type.GlowAxis;

	public Material mat;

	public bool parentGlowToThis;

	[SerializeField]
	private GameObject _glow;

	[Header("Quad Mode Color")]
	public Color color;

	/// <summary>
	/// Created lazily by whichever step first adds a surface. It stays null when nothing was found,
	/// and that lets Process skip creating an empty glow object.
	/// </summary>
	private GlowBuilder _builder;

	private void Awake()
	{
		Process();
	}

	private void OnDestroy()
	{
		if (_glow != null)
		{
			UnityEngine.Object.Destroy(_glow.GetComponent<MeshFilter>().sharedMesh);
			UnityEngine.Object.Destroy(_glow);
		}
	}

	[ContextMenu("Rebuild")]
	private void Process()
	{
		switch (source)
		{
		case Type.Quad:
			Debug.LogError("BuildGlow QUAD");
			{
				foreach (MeshFilter meshFilter in GetComponentsInChildren<MeshFilter>())
				{
					AddMeshQuads(meshFilter);
				}
				break;
			}
		case Type.GlowAxis:
			{
				foreach (GlowAxis glowAxis in GetComponentsInChildren<GlowAxis>())
				{
					if (_builder == null)
					{
						_builder = new GlowBuilder();
					}
					_builder.AddSurface(glowAxis.Points, glowAxis.color);
					if (glowAxis.bothSided)
					{
						_builder.AddSurface(glowAxis.BothSidedPoints, glowAxis.color);
					}
				}
				break;
			}
		}
		GlowShape[] shapes = GetComponentsInChildren<GlowShape>();
		if (shapes.Length != 0)
		{
			if (_builder == null)
			{
				_builder = new GlowBuilder();
			}
			foreach (GlowShape shape in shapes)
			{
				_builder.AddSurface(shape, null);
			}
		}
		if (_builder != null)
		{
			_glow = FinalizeMeshQuadsGlow();
			if (parentGlowToThis)
			{
				_glow.transform.parent = base.transform;
			}
		}
	}

	/// <summary>
	/// Treats the index buffer as quads, each written as two consecutive triangles that share an
	/// edge. Each new index from the second triangle is inserted after the index that precedes it
	/// in that triangle. Example: for (0,1,2) and (0,2,3), the only new index is 3, its predecessor
	/// is 2, and the result is 0,1,2,3.
	/// </summary>
	public void AddMeshQuads(MeshFilter mf)
	{
		if (_builder == null)
		{
			_builder = new GlowBuilder();
		}
		Mesh sharedMesh = mf.sharedMesh;
		int[] triangles = sharedMesh.triangles;
		Vector3[] vertices = sharedMesh.vertices;
		for (int i = 0; i < triangles.Length; i += 6)
		{
			List<int> quad = new List<int>();
			for (int j = 0; j < 3; j++)
			{
				quad.Add(triangles[i + j]);
			}
			for (int k = 3; k < 6; k++)
			{
				int vertexIndex = triangles[i + k];
				if (!quad.Contains(vertexIndex))
				{
					int previous = triangles[i + ((k == 3) ? 5 : (k - 1))];
					int position = quad.IndexOf(previous);
					quad.Insert(position + 1, vertexIndex);
				}
			}
			// If the two triangles do not share exactly two corners, the list is not four long and
			// that pair is skipped.
			if (quad.Count != 4)
			{
				Debug.Log("Couldn't find quad " + quad.Count);
				continue;
			}
			List<Vector3> points = new List<Vector3>();
			foreach (int quadIndex in quad)
			{
				points.Add(mf.transform.TransformPoint(vertices[quadIndex]));
			}
			_builder.AddSurface(points, color);
		}
	}

	public GameObject FinalizeMeshQuadsGlow()
	{
		GameObject gameObject = new GameObject("Glow");
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>().sharedMaterial = mat;
		gameObject.GetComponent<MeshFilter>().sharedMesh = _builder.BuildMesh();
		gameObject.layer = base.gameObject.layer;
		_builder = null;
		return gameObject;
	}

	[ContextMenu("Assign GlowAxis to hierarchy")]
	private void AssignGlowAxis()
	{
		foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>())
		{
			// Marks child renderers that have no GlowAxis yet and either use the light shader
			// named here or carry a light-mesh component, so that the next Rebuild includes them.
			if (meshRenderer.gameObject.GetComponent<GlowAxis>() == null && ((meshRenderer.sharedMaterial != null && meshRenderer.sharedMaterial.shader.name == "Bakery/Light") || meshRenderer.GetComponent<BakeryLightMesh>() != null))
			{
				meshRenderer.gameObject.AddComponent<GlowAxis>();
			}
		}
	}
}
