/*
 * Supplies the four world-space corners of one glowing quad to GlowBuilder, plus an optional
 * opposite-facing quad. When the mesh has exactly four vertices, the corners come from its
 * triangles. Otherwise, a unit quad is turned to face the chosen axis and mapped through this
 * transform. A mirrored scale reverses the corner order in both paths. OnValidate derives the glow
 * color from the light material or the light-mesh component on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlowAxis : MonoBehaviour
{
	public enum Axis
	{
		X,
		Y,
		Z,
		Xn,
		Yn,
		Zn
	}

	public Axis axis;

	public bool bothSided;

	public Color color = new Color(0f, 0f, 0f, 0f);

	/// <summary>
	/// Indexed by the Axis value, so the entries must stay in enum order. Each negative direction
	/// sits three places after its positive one, and BothSidedPoints relies on that.
	/// </summary>
	private Vector3[] _direction = new Vector3[6]
	{
		Vector3.right,
		Vector3.up,
		Vector3.forward,
		-Vector3.right,
		-Vector3.up,
		-Vector3.forward
	};

	public List<Vector3> Points
	{
		get
		{
			List<Vector3> result = new List<Vector3>();
			Mesh sharedMesh = GetComponent<MeshFilter>().sharedMesh;
			// The mesh path clears bothSided, so BothSidedPoints returns null for such objects
			// from then on.
			if (sharedMesh != null && sharedMesh.vertexCount == 4)
			{
				bothSided = false;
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
					if (quad.Count != 4)
					{
						Debug.Log("Couldn't find quad " + quad.Count);
						continue;
					}
					// Swapping corners 1 and 3 reverses the loop: 0,1,2,3 becomes 0,3,2,1.
					if (Invert)
					{
						int swap = quad[1];
						quad[1] = quad[3];
						quad[3] = swap;
					}
					foreach (int quadIndex in quad)
					{
						result.Add(base.transform.TransformPoint(vertices[quadIndex]));
					}
				}
				return result;
			}
			// Fallback: the ±1 Quad corners are halved into a 1×1 square at z = 0.5, then rotated
			// so that local forward points along the chosen axis.
			int axisIndex = (int)axis;
			Vector3[] quadCorners = Quad;
			Quaternion rotation = Quaternion.LookRotation(_direction[axisIndex]);
			for (int l = 0; l < 4; l++)
			{
				result.Add(base.transform.TransformPoint(rotation * (0.5f * quadCorners[l])));
			}
			return result;
		}
	}

	public List<Vector3> BothSidedPoints
	{
		get
		{
			if (!bothSided)
			{
				return null;
			}
			List<Vector3> result = new List<Vector3>();
			// Adding 3 modulo 6 picks the opposite axis. For example, Y (1) gives Yn (4), and Zn
			// (5) gives Z (2).
			int opposite = ((int)axis + 3) % 6;
			Vector3 direction = _direction[opposite];
			Vector3[] quadCorners = Quad;
			Quaternion rotation = Quaternion.LookRotation(direction);
			for (int i = 0; i < 4; i++)
			{
				result.Add(base.transform.TransformPoint(rotation * (0.5f * quadCorners[i])));
			}
			return result;
		}
	}

	/// <summary>
	/// True when an odd number of scale axes are negative, which makes the transform a mirror.
	/// </summary>
	private bool Invert => base.transform.lossyScale.x * base.transform.lossyScale.y * base.transform.lossyScale.z < 0f;

	private Vector3[] Quad
	{
		get
		{
			if (Invert)
			{
				return new Vector3[4]
				{
					new Vector3(1f, 1f, 1f),
					new Vector3(1f, -1f, 1f),
					new Vector3(-1f, -1f, 1f),
					new Vector3(-1f, 1f, 1f)
				};
			}
			return new Vector3[4]
			{
				new Vector3(1f, 1f, 1f),
				new Vector3(-1f, 1f, 1f),
				new Vector3(-1f, -1f, 1f),
				new Vector3(1f, -1f, 1f)
			};
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		for (int i = 0; i < Points.Count; i++)
		{
			Gizmos.DrawLine(Points[i], Points[(i + 1) % 4]);
		}
		Vector3 normal = Vector3.Cross(Points[1] - Points[0], Points[2] - Points[1]).normalized;
		Vector3 center = (Points[0] + Points[2]) / 2f;
		Gizmos.DrawLine(center, center + normal);
		if (bothSided)
		{
			for (int j = 0; j < BothSidedPoints.Count; j++)
			{
				Gizmos.DrawLine(BothSidedPoints[j], BothSidedPoints[(j + 1) % 4]);
			}
		}
	}

	/// <summary>
	/// Resets color to white on every inspector change. For the light shader, it then samples the
	/// main texture at the mesh's first UV and tints by the material color. Otherwise, it
	/// multiplies in the light-mesh component's color.
	/// </summary>
	private void OnValidate()
	{
		color = Color.white;
		Renderer lightRenderer = GetComponent<Renderer>();
		if (lightRenderer != null && lightRenderer.sharedMaterial.shader.name == "Bakery/Light")
		{
			Texture2D texture = lightRenderer.sharedMaterial.mainTexture as Texture2D;
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (texture != null && meshFilter != null)
			{
				Vector2 uv = meshFilter.sharedMesh.uv[0];
				color = texture.GetPixel(Mathf.FloorToInt(uv.x * (float)texture.width), Mathf.FloorToInt(uv.y * (float)texture.height));
			}
			color *= lightRenderer.sharedMaterial.color;
		}
		else
		{
			BakeryLightMesh lightMesh = GetComponent<BakeryLightMesh>();
			if ((bool)lightMesh)
			{
				color = lightMesh.color * color;
			}
		}
	}
}
