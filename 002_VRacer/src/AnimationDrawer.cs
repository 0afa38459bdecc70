/*
 * Draws an AnimationCurve as a gizmo polyline inside a RectTransform frame, plus vertical marker
 * lines at the x positions in lines. Draw re-reads the curve's end time whenever the key count
 * changes, then maps the normalized range 0..1 across that time and scales the result into the
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AnimationDrawer {
	public AnimationCurve curve;
	public float alpha = 1;
	public int steps = 100;
	public List<float> lines = new List<float>();
	public Vector2 scale = Vector2.one;
	public RectTransform frame;
	public Color color;
	private int _keyCount;
	private float _length;

	public void Draw ()
	{
		if (this._keyCount != this.curve.length)
		{
			this._keyCount = this.curve.length;
			var keys = this.curve.keys;
			// The end time of the last key sets the curve length, so this assumes the curve has at
			// least one key.
			this._length = keys[this._keyCount - 1].time;
		}
		Gizmos.color = new Color(this.color.r, this.color.g, this.color.b, this.alpha);

		// With the default scale of (1, 1), x from 0 to 1 spans the frame width and a curve value
		// of 1 reaches the frame height.
		Gizmos.matrix = Matrix4x4.TRS(this.frame.transform.position, this.frame.transform.rotation, Vector3.Scale (this.frame.transform.lossyScale, new Vector3(this.frame.rect.width / this.scale.x, this.frame.rect.height / this.scale.y, 1)));

		for (int i = 0; i < steps; i++)
		{
			// For example, with steps 100 and a length of 2, i = 50 gives x = 0.5 and samples time
			// 1.
			float x = i * 1f / steps;
			float xNext = (i + 1) * 1f / steps;
			Gizmos.DrawLine(
				new Vector3(x, curve.Evaluate(x * this._length), 0),
				new Vector3(xNext, curve.Evaluate(xNext * this._length), 0)
			);
		}

		for (int i = 0; i < this.lines.Count; i++)
		{
			Gizmos.DrawLine(
				new Vector3(this.lines[i], 0),
				new Vector3(this.lines[i], this.scale.y, 0)
			);
		}
	}
}
