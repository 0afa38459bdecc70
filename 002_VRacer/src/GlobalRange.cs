/*
 * Places the templates in objects along a stretch of the shared track and, outside play mode,
 * bakes them into combined meshes under this transform. Refresh clears existing children, syncs
 * each setting's optional parts and has each visible template draw DuplicateObject records per
 * side. Those records are then sorted, split by material and each group run through a
 * DuplicateJob, giving one child mesh per material. Limits are track distances that may wrap past
 * the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalRange : MonoBehaviour
{
	public Vector2 limits = new Vector2(1,100);
	public List<ObjectSettings> objects = new List<ObjectSettings>();

	public bool pointRange;

	[Rename("XCurve")] public AnimationCurve pCurveX;
	[Rename("YCurve")] public AnimationCurve pCurveY;

	public bool worldUp;
	public bool absoluteHeight;
	public float height;

	/// <summary>
	/// Static, so every range reads the same track; RangeTitle and ValidatedLimits need it set.
	/// </summary>
	public static ITrackSequence trackSequence;
	[HideInInspector]
	public FurnitureLegacyLibrary library;

	public List<FurnitureLegacyLibrary.Template> LibraryContent { get { return library.library; } set { library.library = value; } }
	void	RefreshFromInspector()
	{
		Refresh(null, null);
	}

	public void Refresh (WallCollider wall, List<DuplicateObject> duplicate)
	{
		// The inspector path passes null and gets a local list.
		if (duplicate == null)
			duplicate = new List<DuplicateObject>();
		Clear ();
		foreach (var it in objects) {
			if (it.template != null) {
				it.Refresh ();
				if (it.show) {
					// Draw receives -1 for left, 2 for right and 0.5 for both centre modes, with
					// CenterStretch adding a true flag; Both draws left and right.
					if (it.side == ObjectSettings.Side.Left || it.side == ObjectSettings.Side.Both)
						it.template.Draw (wall, duplicate, this.transform, -1, it, this);
					if (it.side == ObjectSettings.Side.Right || it.side == ObjectSettings.Side.Both)
						it.template.Draw (wall, duplicate, this.transform, 2, it, this);
					if (it.side == ObjectSettings.Side.Center)
						it.template.Draw (wall, duplicate, this.transform, 0.5f, it, this);
					if (it.side == ObjectSettings.Side.CenterStretch)
						it.template.Draw (wall, duplicate, this.transform, 0.5f, it, this, true);
				}
			}
		}

		if( !Application.isPlaying )
		{
			List<DuplicateObject> remainingObjects = duplicate;
			// Ordering by material instance ID makes equal materials contiguous, sorted by
			// lengthOnTrack within a group, so RemoveRange drops exactly the group just collected.
			remainingObjects.Sort(delegate(DuplicateObject x, DuplicateObject y) { 
				return x.material == y.material ?  x.lengthOnTrack.CompareTo(y.lengthOnTrack) : x.material.GetInstanceID().CompareTo(y.material.GetInstanceID()); });
			while( remainingObjects.Count > 0 )
			{
				Material activeMaterial = remainingObjects[0].material;
				List<DuplicateObject> record = new List<DuplicateObject>();
				for( int i = 0; i < remainingObjects.Count; i++ )
				{
					if( remainingObjects[i].material == activeMaterial )
					{
						record.Add( remainingObjects[i] );
					}
				}
				remainingObjects.RemoveRange( 0, record.Count );
				var job = new DuplicateJob(record, transform);
				job.Run();
				job.Complete();
			}
		}

	}

	public void Mirror ()
	{
		foreach (var it in objects) {
			if (it.side == ObjectSettings.Side.Right)
				it.side = ObjectSettings.Side.Left;
			else if (it.side == ObjectSettings.Side.Left)
				it.side = ObjectSettings.Side.Right;
		}
	}

	public void ForceBothSides ()
	{
		foreach (var it in objects)
		{
			if (it.side == ObjectSettings.Side.Right || it.side == ObjectSettings.Side.Left)
				it.side = ObjectSettings.Side.Both;
		}
	}

	[ContextMenu ("Clear")]
	public void Clear ()
	{
		// The first child is detached and destroyed each pass until none remain.
		while (transform.childCount > 0) {
			Transform child = transform.GetChild (0);
			child.parent = null;
			DestroyImmediate (child.gameObject);
		}
	}

	private string RangeTitle {
		get {
			// A start past the end wraps over the track end: length 1000 with limits (900, 100)
			// gives 1000 - 800 = 200.
			float length = (limits.x <= limits.y) ? (limits.y - limits.x) : (trackSequence.Length - (limits.x - limits.y));
			return "Range Definition (length=" + Mathf.RoundToInt (length).ToString () + ")";
		}
	}

	/// <summary>
	/// Wraps both limits into 0..Length and writes them back into limits: with length 1000, (-100,
	/// 1200) becomes (900, 200). A non-positive length only logs an error.
	/// </summary>
	public Vector2 ValidatedLimits
	{
		get{
			float totalLength = trackSequence.Length;
			if (totalLength <= 0) {
				Debug.LogError ("trackSequence length must not be 0");
				return limits;
			}
			if (limits.x == 0 && limits.y == totalLength)
				return limits;
			while (limits.x < 0)
				limits.x += totalLength;
			while (limits.x > totalLength)
				limits.x -= totalLength;
			while (limits.y < 0)
				limits.y += totalLength;
			while (limits.y > totalLength)
				limits.y -= totalLength;
			return limits;
		}
	}
}
