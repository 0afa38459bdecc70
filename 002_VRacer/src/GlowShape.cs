/*
 * Holds a 2D outline in the object's local XY plane for GlowBuilder. With mirrorX on, Points
 * returns the stored points followed by their X-mirrored copies in reverse order, forming a
 * symmetric loop. The returned list is reused and refilled on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlowShape : MonoBehaviour
{
	public bool mirrorX = true;

	public Color color;

	[SerializeField]
	private List<Vector2> points;

	private List<Vector2> _points;

	private List<Vector3> _meshPoints;

	public List<Vector2> Points
	{
		get
		{
			if (!mirrorX)
			{
				return points;
			}
			if (_points == null)
			{
				_points = new List<Vector2>();
			}
			else
			{
				_points.Clear();
			}
			_points.AddRange(points);
			Vector2 mirror = new Vector2(-1f, 1f);
			// Example: [(1,0),(2,1)] becomes [(1,0),(2,1),(-2,1),(-1,0)].
			for (int i = points.Count - 1; i >= 0; i--)
			{
				_points.Add(Vector2.Scale(mirror, points[i]));
			}
			return _points;
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = Color.white;
		List<Vector2> points = Points;
		Vector2 center = Vector3.zero;
		for (int i = 0; i < points.Count; i++)
		{
			center += points[i];
			Gizmos.DrawLine(points[i], points[(i + 1) % points.Count]);
		}
		center /= points.Count;
		// The normal line needs at least three points.
		if (points.Count >= 3)
		{
			Vector3 normal = Vector3.Cross(points[1] - points[0], points[2] - points[1]).normalized;
			Gizmos.DrawLine(center, (Vector3)center + 0.1f * normal);
		}
	}
}
