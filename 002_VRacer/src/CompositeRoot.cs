/*
 * Collects the CompositePart objects under this root by role, then lays copies of their mesh
 * renderers along a stretch of the track held in the static trackSequence. The role lists must be
 * filled by Refresh before Draw reads them; Draw and OptionalParts call it while the lists are
 * still null. Draw walks the direct children and repeats each one at evenly spaced slots across
 * the range. It keeps or drops each slot by the child's role and records one DuplicateObject per
 * renderer. When wallCollider is set, it also appends a vertical strip to the given WallCollider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompositeRoot : MonoBehaviour
{
	private static Material _default;

	/// <summary>
	/// The default material for all parts. If this root does not specify a material, the DefaultMaterial will be used.
	/// </summary>
	/// <value>The default material.</value>
	public static Material DefaultMaterial
	{
		get
		{
			// Created on first use and kept in a static field, so every root reads the same
			// instance afterwards.
			if(_default == null)
			{
				_default = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            }
			return _default;
		}
	}

	public float spacing = 20;
	public float width = 10;
	public Vector2 positionOffset = new Vector3(0, 0);

	public bool wallCollider = false;
	public static int trackBorderLayer = 19;

	public static ITrackSequence trackSequence;
	public enum Sides { Left, Center, Right }

	[SerializeField] List<Transform> _startParts;
	[SerializeField] List<Transform> _endParts;
	[SerializeField] List<Transform> _stretchPart;
	[SerializeField] List<Transform> _startStretchParts;
	[SerializeField] List<Transform> _endStretchParts;
	[SerializeField] List<Transform> _stretchXZPart;
	[SerializeField] List<Transform> _optionalPart;


	public List<Transform> OptionalParts
	{
		get
		{
			// A null _startParts stands for all seven lists being unbuilt, since Refresh assigns
			// them together.
			if(_startParts == null)
				Refresh();
			return _optionalPart;
        }
	}

	/// <summary>
	/// Rebuilds every list from scratch, so parts removed since the last call drop out.
	/// GetComponentsInChildren also returns this object's own part and deeper descendants. Every
	/// PartType value has a case, so each part lands in exactly one list.
	/// </summary>
	public void Refresh()
	{
		_startParts = new List<Transform>();
		_endParts = new List<Transform>();
		_stretchPart = new List<Transform>();
		_stretchXZPart = new List<Transform>();
		_startStretchParts = new List<Transform>();
		_endStretchParts = new List<Transform>();
		_optionalPart = new List<Transform>();
		var parts = gameObject.GetComponentsInChildren<CompositePart>();
		for(int i = 0; i < parts.Length; i++)
		{
			switch(parts[i].partType)
			{
				case CompositePart.PartType.Start:
					_startParts.Add(parts[i].transform);
					break;
				case CompositePart.PartType.End:
					_endParts.Add(parts[i].transform);
					break;
				case CompositePart.PartType.StartStretch:
					_startStretchParts.Add(parts[i].transform);
					break;
				case CompositePart.PartType.EndStretch:
					_endStretchParts.Add(parts[i].transform);
					break;
				case CompositePart.PartType.Stretch:
					_stretchPart.Add(parts[i].transform);
					break;
				case CompositePart.PartType.StretchXZ:
					_stretchXZPart.Add(parts[i].transform);
					break;
				case CompositePart.PartType.Optional:
					_optionalPart.Add(parts[i].transform);
					break;
			}
		}
	}

	static bool useAdvancedModeCurves = false;

	public void Draw(WallCollider wall, List<DuplicateObject> duplicate, Transform root, float side, ObjectSettings settings, GlobalRange gRange, bool centerStretch = false)
	{
		if(_startParts == null)
			Refresh();
		// Resetting the root to the origin makes each child's world matrix equal its placement
		// relative to the root, and that matrix is what gets copied into each DuplicateObject.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		var rightSide = side >= 0.5f;
		// A range whose x exceeds y wraps past the track's end: on a 1000-long track, x 900 and y
		// 100 give a length of 1000 - 800 = 200.
		var limits = gRange.ValidatedLimits + settings.relativeRange;
		// The spacing comes from settings when positive and from this root's field otherwise, and
		// is never below 5.
		float spacing = Mathf.Max(5, settings.spacing > 0 ? settings.spacing : this.spacing);
		float _start = limits.x;
		float _length = limits.x <= limits.y ? limits.y - limits.x : trackSequence.Length - (limits.x - limits.y);
		// The slot count is rounded and at least 1. Spacing is then stretched so that count slots
		// fill the range exactly, and s records that stretch: length 103 at spacing 20 gives count
		// 5, s 1.03 and spacing 20.6.
		int count = Mathf.RoundToInt(_length / spacing);
		count = Mathf.Max(1, count);
		float rCurveValue = 0;
		float s = 1f * _length / count / spacing;
		spacing = _length / count;

		var helper = new GameObject("helper").transform;
		helper.SetParent(root);

		for(int p = 0; p < transform.childCount; ++p)
		{
			var cTran = transform.GetChild(p);
			var mRenderers = cTran.GetComponentsInChildren<MeshRenderer>();
			_start = limits.x;
			for(int i = 0; i < count; ++i)
			{
				// Pattern characters are read cyclically by slot index, so "10" keeps slots 0, 2,
				// 4 and so on, and an empty pattern keeps every slot. Dropped slots still advance
				// _start.
				if(string.IsNullOrEmpty(settings.pattern) || settings.pattern[i % settings.pattern.Length]=='1')
				{
					// Start, Stretch and StartStretch parts appear only in slot 0, and End and
					// EndStretch parts only in the last slot. Optional parts appear only where
					// settings.ShowOptionalPart allows, and StretchXZ parts have no rule, so they
					// fill every kept slot.
					bool skip = false;
					skip = (i > 0) && _startParts.Contains(cTran);
					skip = skip || (i < count - 1) && _endParts.Contains(cTran);
					skip = skip || _optionalPart.Contains(cTran) && !settings.ShowOptionalPart(cTran);
					skip = skip || _stretchPart.Contains(cTran) && (i > 0);
					skip = skip || _startStretchParts.Contains(cTran) && (i > 0);
					skip = skip || _endStretchParts.Contains(cTran) && (i < count - 1);
					if(!skip)
					{
						foreach(var r in mRenderers)
						{
							Debug.Log(string.Format("Process {0} at {1}", r.name, _start));
							// The matrix product reduces to the renderer's own world matrix, and s
							// passes on the spacing stretch.
							duplicate.Add(new DuplicateObject(trackSequence, r.transform, cTran.localToWorldMatrix * (cTran.worldToLocalMatrix * r.transform.localToWorldMatrix), _start, rightSide, s, gRange, settings));
						}
						skip = true;
					}

					if(!skip)
					{
						var pos = transform.InverseTransformPoint(cTran.position);
						pos.z *= s;
						float start1 = _start + pos.z;
						if(start1 < 0) start1 += trackSequence.Length;
						pos += (Vector3)settings.positionOffset;
						pos.z = 0;
						Vector3 rot = cTran.localEulerAngles + settings.rotationOffset;
						if(useAdvancedModeCurves && settings.advanced)
						{
							rot.x += settings.rCurveX.Evaluate(rCurveValue);
							rot.y += settings.rCurveY.Evaluate(rCurveValue);
							rot.z += settings.rCurveZ.Evaluate(rCurveValue);
						}
						if(!rightSide)
						{
							pos = Vector3.Scale(new Vector3(-1, 1, 1), pos);
							rot = Vector3.Scale(new Vector3(1, -1, -1), rot);
						}

						helper.localScale = Vector3.one;
						trackSequence.PositionAndOrientationFromBuiltTrack(helper, start1, pos, gRange.worldUp, gRange.absoluteHeight, gRange.height, side);
						helper.Rotate(rot, Space.Self);
						if(settings.scale.x * settings.scale.y * settings.scale.z != 0)
						{
							helper.localScale = Vector3.Scale(settings.scale, helper.localScale);
						}
						if(!rightSide)
						{
							helper.localScale = Vector3.Scale(new Vector3(-1, 1, 1), helper.localScale);
						}

						foreach(var mRenderer in mRenderers)
						{
							Debug.Log(string.Format("Duplicate {0} at {1}", mRenderer.name, start1));
							duplicate.Add(new DuplicateObject(trackSequence, mRenderer.transform, helper.localToWorldMatrix * (cTran.worldToLocalMatrix * mRenderer.transform.localToWorldMatrix), start1, rightSide, 1, null, null));
						}
					}
				}

				_start += spacing;
			}
		}

		if(Application.isPlaying)
		{
			Destroy(helper.gameObject);
		}
		else
		{
			DestroyImmediate(helper.gameObject);
		}

		// The wall is split into steps of about FurnitureWallColliderSpacing, at least 1, with a
		// bottom vertex and a top vertex TrackHeight higher per step. So length steps need
		// length+1 vertex pairs, and offset places the new indices after the vertices already in
		// the list.
		if(wallCollider && wall != null)
		{
			var length = Mathf.RoundToInt( (count*spacing) / trackSequence.FurnitureWallColliderSpacing);
			length = Mathf.Max(1, length);
			Vector3 pos = Vector3.zero;
			var h = trackSequence.TrackHeight;
			var offset = wall.vertices.Count;
			for(int i = 0;i< length+1; i++)
			{
				var start1 = Mathf.Lerp(limits.x, limits.x + count * spacing, 1f * i / length);
				pos = settings.positionOffset;
				pos.z = 0;
				if(!rightSide)
					pos.x *= -1f;
				wall.vertices.Add(trackSequence.WorldPosition(start1, pos, rightSide?2:-1));
				pos.y += h;
				wall.vertices.Add(trackSequence.WorldPosition(start1, pos, rightSide ? 2 : -1));
			}
			// Each step adds two triangles whose winding is mirrored between sides: with offset 0
			// the first quad is (0,3,1),(0,2,3) on the right and (0,1,3),(0,3,2) on the left.
			var dir = rightSide ? 0 : 1;
			for(int i = 0; i < length; i++)
			{
				wall.triangles.Add(i*2+offset);
				wall.triangles.Add(i*2 + 3 - 2 * dir+ offset);
				wall.triangles.Add(i*2 + 1 + 2 * dir+ offset);
				wall.triangles.Add(i*2 + offset);
				wall.triangles.Add(i * 2 + 2 + dir + offset);
				wall.triangles.Add(i*2+ 3 - dir+ offset);
			}
		}
	}
}
