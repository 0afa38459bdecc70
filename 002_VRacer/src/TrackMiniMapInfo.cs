/*
 * Builds minimap points from the same ribbon mesh as TrackInfo: vertices are split into left and
 * right edges by UV x, sorted by UV y (flipped when reverse) and averaged pair by pair, with
 * positions kept in the mesh's local space.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackMiniMapInfo
{
	private List<Vector3> _steps = new List<Vector3>();

	/// <summary>
	/// Wraps non-negative indices so callers can run past the end of the loop.
	/// </summary>
	public Vector3 GetPosition(int index) => _steps[index % _steps.Count];

	public TrackMiniMapInfo(MeshFilter trackCurve, bool reverse, bool swapXaxis = false)
	{
		var mesh = trackCurve.GetComponent<MeshFilter>().sharedMesh;
		var vertices = mesh.vertices;
		var uvs = mesh.uv;
		List<VertexInfo> infoLeft = new List<VertexInfo>();
		List<VertexInfo> infoRight = new List<VertexInfo>();

		for (int i = 0; i < vertices.Length; i++)
		{
			var pos = vertices[i];
			if (uvs[i].x < 0.5f)
			{
				infoLeft.Add(new VertexInfo(pos, uvs[i]));
			}
			else
			{
				infoRight.Add(new VertexInfo(pos, uvs[i]));
			}
		}

		infoLeft.Sort((x, y) => reverse ? y.uv.y.CompareTo(x.uv.y) : x.uv.y.CompareTo(y.uv.y));
		infoRight.Sort((x, y) => reverse ? y.uv.y.CompareTo(x.uv.y) : x.uv.y.CompareTo(y.uv.y));

		// Iterates over the left side's count, so the right side needs at least as many vertices.
		for (int i = 0; i < infoLeft.Count; i++)
		{
			_steps.Add((infoLeft[i].position + infoRight[i].position) / 2);
		}
	}
}
