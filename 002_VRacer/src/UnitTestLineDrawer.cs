/*
 * Keeps a list of polylines and draws each one as an editor gizmo on every gizmo pass. A
 * context-menu action logs the total length of each line. Line copies the points it is given, so
 * later changes to the caller's list do not change what is drawn or measured.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTestLineDrawer : JMonoSingleton<UnitTestLineDrawer>
{
	public class Line
	{
		private Color color;

		private List<Vector3> points = new List<Vector3>();

		public Line(List<Vector3> p, Color c)
		{
			foreach (Vector3 point in p)
			{
				points.Add(point);
			}
			color = c;
		}

		public void Draw()
		{
			Gizmos.color = color;
			// A line with fewer than two points draws nothing, because the loop never runs.
			for (int i = 0; i < points.Count - 1; i++)
			{
				Gizmos.DrawLine(points[i], points[i + 1]);
			}
		}

		/// <summary>
		/// Sums the distances between consecutive points. For example, (0,0,0), (3,4,0), (3,4,2)
		/// gives 5 + 2 = 7. It needs at least one point, since points[0] is read before the loop.
		/// </summary>
		public float Length()
		{
			float length = 0f;
			Vector3 previous = points[0];
			for (int i = 1; i < points.Count; i++)
			{
				length += (previous - points[i]).magnitude;
				previous = points[i];
			}
			return length;
		}
	}

	public int lineCount = 10;

	[SerializeField]
	private int _currentCount;

	private List<Line> linesToDraw = new List<Line>();

	public void DeclareLine(List<Vector3> points, Color c)
	{
	}

	private void OnDrawGizmos()
	{
		foreach (Line line in linesToDraw)
		{
			line.Draw();
		}
	}

	[ContextMenu("Dump Length")]
	public void DumpLength()
	{
		foreach (Line line in linesToDraw)
		{
			Debug.Log(line.Length());
		}
	}
}
