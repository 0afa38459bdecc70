/*
 * Chains child TrackSegment objects end to end into one track addressed by distance along it.
 * RebuildData walks children in sibling order, adding each Settings.Length into cumulative
 * start/end ranges. Data, Segments and Length rebuild these lazily while empty or zero. Queries
 * turn a distance into a segment plus a 0–1 parameter through FindSegment and pass that on to the
 * segment. RebuildAfter places each segment at its predecessor's end frame, carries roll and slope
 * across, and rebuilds meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackTools : MonoBehaviour {

}
		
public class TrackSequence : JMonoSingleton<TrackSequence>, ITrackSequence {
	public class SegmentData
	{
		public TrackSegment segment;
		public float startLength;
		public float endLength;
		public SegmentData(TrackSegment s, float startLen, float endLen) { segment=s; startLength=startLen; endLength=endLen; }
		/// <summary>
		/// Inclusive at both ends, so a shared boundary matches two segments and the search order
		/// decides which one is used.
		/// </summary>
		public bool Contains(float t) { return t >= startLength && t <= endLength; }
	}

	// track rendering settings
	public TrackSegmentSettings renderSettings = new TrackSegmentSettings();

	// automatic rendering controls
	public bool autoSelectSegments = true;
	public bool loop;
	
	// these values are required in order to build body correctly
	// for best result values must be in alphabetical order <=> if Collider < Track => using delta = 1, if Collider < Track < Fence = > delta = 2
	// default is : TrackCollider < TrackBody < RacerBody < RacerCorp < Fence < FrontWheels
	private int trackLimitLayer = 17;
	private int trackLayer = 18;
	private int trackBorderLayer = 19;
	private int renderLayer;
	public Transform trackBuildParent;
	
	// track global parameters
	public float trackHeight = 5;
	public bool includeTrackBorderCollider = true;
	public float furnitureWallColliderSpacing = 10f;
	public float TrackHeight { get{return trackHeight;} }
	public float FurnitureWallColliderSpacing { get{return furnitureWallColliderSpacing;} }

	// lightmap setting, will be passed as default to segments
	public float scaleInLightmap = 2;
	public float lightProbeSpacing = 50f;
	
	// equivalent to track length
	public float _length = 0;

	// tmp data used for mesh building & culling
	// can't be serialized
	List<SegmentData> _data = new List<SegmentData>();
	List<TrackSegment> _segments = new List<TrackSegment>();
	protected List<SegmentData> Data
	{
		get {
			// An empty child list leaves this empty, so every access rebuilds again.
			if(_data.Count == 0)
				RebuildData();
			return _data;
		}
	}
	public List<TrackSegment> Segments
	{
		get {
			if(_segments.Count == 0)
				RebuildData();
			return _segments;
		}
	}
	public int SegmentIndex(TrackSegment ts) {
		for(int i=0; i<Segments.Count; i++)
			if(Segments[i]==ts)
				return i;
		// Returns 0 when the segment is absent, the same as for the first segment.
		return 0;
	}

	public Vector2 GetLength(TrackSegment s)
	{
		for(int i=0; i<Data.Count; ++i)
			if(Data[i].segment==s)
				return new Vector2(Data[i].startLength, Data[i].endLength);
		// Returns (0,0) when the segment is absent.
		return Vector2.zero;
	}
	[HideInInspector]
	public Transform builtStaticVersion;

    public float Length
    {
        get
		{
			// A track whose total length is zero rebuilds on every read.
			if(_length == 0)
				RebuildData();
			return _length;
		}
    }

	#region TrackSequence INTERFACE
	public float InTrackRange(float t)
	{
		// Wraps into [0, Length]: with Length 100, -30 gives 70 and 250 gives 50, while exactly
		// 100 stays 100.
		while(t < 0)
			t += Length;
		if(t > Length)
			return t%Length;
		return t;
	}

	public Vector3[] WorldArc(float t1, float t2, Vector2 offset)
	{
		// When t2 < t1 the arc runs across the start line. With Length 100, t1 90 and t2 20 give
		// end 120 and 3 points, at 90, 5 and 20.
		var origTime = t2 >= t1 ? t2 : t2 + Length;
		const float eachTenMeters = 10f;
		var nbPoints = Mathf.Max(2, Mathf.RoundToInt((origTime - t1)/eachTenMeters));
		Vector3[] ret = new Vector3[nbPoints];
		for(int i=0; i<nbPoints; ++i)
			ret[i] = WorldPosition(Mathf.Lerp(t1, origTime, i*1f/(nbPoints-1))%Length, offset);
		return ret;
	}

	public Vector3 WorldPosition(float lengthOnTrack, Vector2 offset)
	{
		float t;
		return FindSegment (lengthOnTrack, out t).WorldPosition (t, offset);
	}

	public Vector3 WorldPosition(float lengthOnTrack, Vector3 offset, float side=2)
	{
		float t;
		TrackSegment ts = FindSegment (lengthOnTrack, out t);

		// dist is |side - 0.5|. Side 2 or -1 gives 1.5 and picks borderWidth, side 0 or 1 gives
		// 0.5 and picks trackWidth, and side 0.5 adds nothing.
		float dist = Mathf.Max(side - 0.5f, 0.5f - side);
		float trackOffset =
			dist >= 1.5f ?
				renderSettings.profile.profiles[0].borderWidth :
				dist > 0 ?
					renderSettings.profile.profiles[0].trackWidth :
					0;
		// Half of the chosen width pushes the offset out from the centre, and sides below 0.5
		// mirror it to the left. Only the first profile's widths are used.
		offset.x += trackOffset/2;
		if(side < 0.5f)
			offset.x *= -1;

		return ts.WorldPosition (t, offset);
	}

	public Vector3 WorldPosition(float lengthOnTrack, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight=false, float height=0, float side=2)
	{
		float t;
		TrackSegment ts = FindSegment (lengthOnTrack, out t);

		float dist = Mathf.Max(side - 0.5f, 0.5f - side);
		float trackOffset =
			dist >= 1.5f ?
				renderSettings.profile.profiles[0].borderWidth :
				dist > 0 ?
					renderSettings.profile.profiles[0].trackWidth :
					0;
		offset.x += trackOffset/2;
		if(side < 0.5f)
		{
			offset.x *= -1;
			// The world-up offset is mirrored too, keeping it on the same side as the position.
			worldUpOffset.x *= -1;
		}

		return ts.WorldPosition (t, offset, worldUpOffset, absoluteHeight, height);
	}

	public Vector3 WorldForward(float lengthOnTrack)
	{
		float t;
		var ts = FindSegment (lengthOnTrack, out t);
		// The segment's local direction at t is turned into world space by its transform.
		return ts.transform.TransformDirection(ts.Settings.Forward(t));
	}

	public Vector3 WorldUp(float lengthOnTrack)
	{
		float t;
		var ts = FindSegment (lengthOnTrack, out t);
		return ts.transform.TransformDirection(ts.Settings.Up(t));
	}

	public Vector3 WorldRight(float lengthOnTrack)
	{
		float t;
		var ts = FindSegment (lengthOnTrack, out t);
		return ts.transform.TransformDirection(ts.Settings.Right(t));
	}
	
	public void PositionAndOrientationFromBuiltTrack(Transform tr, float lengthOnTrack, Vector3 offset, bool worldUp=false, bool absoluteHeight=false, float height=0, float side=2)
	{
		Debug.LogError ("obsolete");
	}

	#endregion
	public void ResetPivot()
	{
	}

	public void RestorePivot(Transform matchingTransform)
	{
	}

	public float EvaluateLength(Vector2 range, Vector2 offset)
	{
		const float triSize = 10f;
		// Sums chords about 10 units long; a range of 0 to 25 gives 3 chords. The result tracks
		// the curved length at this offset, not the distance value.
		var nbTris = Mathf.FloorToInt((range.y - range.x)/triSize) + 1;
		float ret = 0;
		Vector3 p1 = WorldPosition(range.x, offset);
		for(int i=0; i<nbTris; i++)
		{
			var p2 = WorldPosition(Mathf.Lerp(range.x, range.y, ((i+1)*1f/nbTris)), offset);
			ret += (p2-p1).magnitude;
			p1 = p2;
		}
		return ret;
	}
	
	protected override void Awake() {
		base.Awake ();
		// Registers this instance with both holders at startup; RebuildAfter does the same again.
		GlobalRange.trackSequence = this;
		CompositeRoot.trackSequence = this;
	}
	
	/// <summary>
	/// Index of the last segment found, so the next search starts there and nearby lookups end at
	/// once.
	/// </summary>
	int _foundIndex=0;
	public TrackSegment FindSegment(float lengthOnTrack, out float t)
	{
		t = 0;
		int found = -1;
		float f = InTrackRange(lengthOnTrack);
		for(int i=0; i<Data.Count; ++i)
		{
			if(Data[(i+_foundIndex) % Data.Count].Contains(f))
			{
				found = (i+_foundIndex) % Data.Count;
				break;
			}
		}
		if(found == -1)
		{
			// Logs and returns null with t at 0, so callers that go on to use the segment get a
			// null.
			Debug.LogError(string.Format("Segment not found !!!! lengthOnTrack={0} trackSequence={1} fullLenght={2} f={3}", lengthOnTrack, name, _length, f));
			return null;
		}
		_foundIndex = found;
		// t is the fraction through the segment: range 100–150 and f = 120 give 0.4.
		t = (f-Data[_foundIndex].startLength)/(Data[_foundIndex].endLength - Data[_foundIndex].startLength);
		return Data[_foundIndex].segment;
	}

	public void RebuildAll() {
		// The static flag is on only for the duration of this rebuild.
		TrackSegment.forceRefresh = true;
		RebuildAfter();
		TrackSegment.forceRefresh = false;
	}

	public TrackSegment lockRebuild;
	
	void RebuildData()
	{
		_data.Clear();
		_segments.Clear();
		_length = 0;

		for(int t=0; t<transform.childCount; t++)
		{
			var trackSegment = transform.GetChild(t).GetComponent<TrackSegment>();
			// Every child must carry a TrackSegment, because its Settings.Length is read without a
			// check.
			_data.Add(new SegmentData(trackSegment, _length, _length + trackSegment.Settings.Length));
			_length += trackSegment.Settings.Length;
			_segments.Add (trackSegment);
		}
	}
	
	public void Rebuild()
	{
		TrackSegment.forceRefresh = true;
		RebuildForEditor (null);
		TrackSegment.forceRefresh = false;
	}

	public void RebuildForEditor(TrackSegment t=null)
	{
	}
	
	public void RebuildAfter(TrackSegment t=null)
	{
		GlobalRange.trackSequence = this;
		CompositeRoot.trackSequence = this;
		RebuildData();

		// Segments before t are not moved or rebuilt, though RebuildData still recomputes all
		// ranges.
		int idx = t == null ? 0 : t.transform.GetSiblingIndex();
		for(int i=idx; i<transform.childCount; i++)
		{
			var trackSegment = transform.GetChild(i).GetComponent<TrackSegment>();
			// Renames each child to its index and its type name without "TrackSegment".
			trackSegment.name = i.ToString()+"_"+trackSegment.GetType().ToString().Replace("TrackSegment", "");
			trackSegment.gameObject.layer = renderLayer;

			if(i == 0)
			{
				// The first segment is pinned to the parent origin, and everything after is
				// chained from it.
				trackSegment.transform.localPosition = Vector3.zero;
				trackSegment.transform.localRotation = Quaternion.identity;

				if(trackSegment.maintainRoll) {
					trackSegment.Settings.OutRoll = trackSegment.Settings.InRoll;
				}
				trackSegment.RebuildMesh(null);
			}
			else
			{
				var prevSegment = ((TrackSegment)transform.GetChild(i-1).GetComponent<TrackSegment>());
				// lockRebuild keeps its current placement, roll and slope, but its mesh is still
				// rebuilt against the predecessor.
				if (trackSegment != lockRebuild) {
					trackSegment.transform.position = prevSegment.EndPointWorldPosition;
					// Lowers the segment by its roll offset at the start so its surface meets the
					// predecessor's end.
					if(-trackSegment.Settings.RollVerticalOffset(0) != 0)
						trackSegment.transform.Translate(0, -trackSegment.Settings.RollVerticalOffset(0), 0, Space.World);
					trackSegment.transform.LookAt(trackSegment.transform.position + prevSegment.EndPointWorldForward, prevSegment.EndPointWorldUp);
					trackSegment.Prepare();
					if (trackSegment == null || prevSegment == null)
						Debug.LogError (trackSegment+" "+prevSegment);
					// Roll carries on from the predecessor; with maintainRoll the segment stays at
					// that roll to its end.
					trackSegment.Settings.InRoll = prevSegment.Settings.OutRoll;
					if(trackSegment.maintainRoll)
						trackSegment.Settings.OutRoll = trackSegment.Settings.InRoll;
					// Slope continuity is set only on the first one or two segments rebuilt. When
					// idx is 0 this branch is not reached for i == 0, so only segment 1 gets it.
					if (i == idx)
						trackSegment.Settings.SetSlopeInDerivative(prevSegment.Settings.SlopeOutDerivative);
					if (i == idx + 1)
						trackSegment.Settings.SetSlopeInDerivative(prevSegment.Settings.SlopeOutDerivative);
				}
				trackSegment.RebuildMesh(prevSegment);
				
			}
		}
	}

	public float ScreenpointToLength(Vector3 position, Camera view)
	{
		int foundSegment = 0;
		float foundAlpha = 0;
		float minDist = 1e8f;
		for(int i=0; i<Data.Count; ++i)
		{
			var segment = Data[i].segment;
			// Samples t = 0 to 0.99 in 100 steps per segment and skips points behind the camera.
			int steps = 100;
			for(int j=0; j<steps; ++j)
			{
				float t = j*1f/steps;
				Vector3 p = view.WorldToScreenPoint(segment.transform.TransformPoint(segment.Settings.Position(t)));
				if(p.z<=0)
					continue;
				p -= position;
				p.z = 0;
				var m = p.sqrMagnitude;
				if(m < minDist)
				{
					minDist = m;
					foundSegment = i;
					foundAlpha = t;
				}
			}
		}
		// The segment parameter is mapped linearly onto its length range. If nothing was in front
		// of the camera, the result is the first segment's start.
		return Mathf.Lerp(Data[foundSegment].startLength, Data[foundSegment].endLength, foundAlpha);
	}
}
