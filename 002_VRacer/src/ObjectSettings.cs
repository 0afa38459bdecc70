/*
 * Serializable placement settings for one template in a GlobalRange: side, offsets and curves,
 * scale, range and spacing, plus a show flag per optional template part. Refresh keeps the part
 * list in step with the template, and ShowOptionalPart reads it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ObjectSettings
{
	#region Enums & Classes

	public enum Side
	{
		Both,
		Left,
		Right,
		Center,
		CenterStretch
	}

	[System.Serializable]
	public class OptionalPart
	{
		public bool show;

		[HideInInspector]
		public Transform part;

		public string Label {
			get{ return part.ToString (); }
		}

		public OptionalPart (Transform t)
		{
			part = t;
		}
	}
	#endregion

	public CompositeRoot template;
	public Side side = Side.Right;
	[Rename("Show")]
	public bool show = true;

	//Advanced
	[Rename("Advanced")] public bool advanced;

	//Position offset
	[Rename("P")] public Vector2 positionOffset;
	[Rename("XCurve")] public AnimationCurve pCurveX;
	[Rename("YCurve")] public AnimationCurve pCurveY;

	//Rotation offset
	[Rename("R")] public Vector3 rotationOffset;
	[Rename("XRCurve")] public AnimationCurve rCurveX;
	[Rename("YRCurve")] public AnimationCurve rCurveY;
	[Rename("ZRCurve")] public AnimationCurve rCurveZ;

	//Scale
	[Rename("S")] public Vector3 scale = Vector3.one;

	//Range
	[Rename("Rel Range")] public Vector2 relativeRange;
	public float spacing;
	public float width;
	public string pattern = "";
	public List<OptionalPart> optionalParts;


	public void Refresh ()
	{
		List<Transform> parts = new List<Transform> ();
		// Entries whose part is gone or lacks a CompositePart are dropped; i steps back so the
		// element shifted into slot i is still checked.
		for (int i = 0; i < optionalParts.Count; i++) {
			if (optionalParts [i].part == null || optionalParts [i].part.GetComponent<CompositePart> () == null) {
				optionalParts.RemoveAt (i);
				i--;
				continue;
			}
			parts.Add (optionalParts [i].part);
		}
		// Template parts not yet listed are appended with show left false.
		for (int i = 0; i < template.OptionalParts.Count; i++) {
			if (!parts.Contains (template.OptionalParts [i])) {
				optionalParts.Add (new OptionalPart(template.OptionalParts [i]));
			}
		}
	}
	private string Name {
		get {
			if (!template)
				return "Null";
			return template.name + " (" + side.ToString () + ")";
		}
	}

	/// <summary>
	/// Parts missing from the list count as hidden.
	/// </summary>
	public bool ShowOptionalPart (Transform t)
	{
		for (int i = 0; i < optionalParts.Count; i++) {
			if (optionalParts [i].part == t)
				return optionalParts [i].show;
		}
		return false;
	}

}
