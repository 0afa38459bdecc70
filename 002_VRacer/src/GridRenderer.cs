/*
 * At Start, builds point pairs for grid lines on the x = 1 and x = -1 faces of a cube spanning -1
 * to 1, then passes them to LineTools.Render. There are cellCount.x + 1 depth slices and
 * cellCount.y + 1 height slices.
 */
using UnityEngine;

public class GridRenderer : MonoBehaviour
{
	public Color color = Color.white;

	public Vector2Int cellCount = new Vector2Int(8, 8);

	private void Start()
	{
		System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
		System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
		for (int i = 0; i <= cellCount.x; i++)
		{
			// With cellCount.x = 8, z runs from -1 to 1 in steps of 0.25.
			float z = -1f + (float)i * 2f / (float)cellCount.x;
			points.Add(new Vector3(1f, 1f, z));
			points.Add(new Vector3(1f, -1f, z));
			points.Add(new Vector3(-1f, 1f, z));
			points.Add(new Vector3(-1f, -1f, z));
		}
		for (int j = 0; j <= cellCount.y; j++)
		{
			float y = -1f + (float)j * 2f / (float)cellCount.y;
			points.Add(new Vector3(1f, y, 1f));
			points.Add(new Vector3(1f, y, -1f));
			points.Add(new Vector3(-1f, y, 1f));
			points.Add(new Vector3(-1f, y, -1f));
		}
		// One index per pair, using the even point indices 0, 2, 4 and so on.
		for (int k = 0; k < points.Count / 2; k++)
		{
			indices.Add(k * 2);
		}
		LineTools.Render(base.gameObject, points, indices, color, false, 1);
	}
}
