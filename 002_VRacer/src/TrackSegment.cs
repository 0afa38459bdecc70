/*
 * Builds the visible mesh of one track segment from the ITrackSegment shape that a subclass binds
 * in Init. InitComponents keeps one MeshPart child per part of the current profile. RebuildMesh
 * then has each part sample LengthVertexCount cross-sections along t and pass them to the profile
 * part's AddSection. The first section snaps to the previous segment's end frame, and on a looped
 * track's last segment the final section can snap to the first segment's start; UV offsets carry
 * over between matching parts.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using Random = UnityEngine.Random;

public class TrackSegment : MonoBehaviour
{
	/// <summary>
	/// When set, InitComponents rebuilds the part children even if nothing changed.
	/// </summary>
	public static bool forceRefresh = false;

	public class MeshPart
	{
		private Transform transform;
		private Mesh _mesh;
		private TrackProfile.Profile.Part _profilePart;

		public TrackProfile.Profile.Part ProfilePart
		{
			get {
				return _profilePart;
			}
		}

		public float initialUVOffset;
		public float endUVOffset;

		public void MatchUVOffset(TrackSegment.MeshPart part)
		{
			// Compared by reference, so the UV offset carries over only from the very same profile
			// part object.
			if((object)part.ProfilePart==(object)_profilePart)
				initialUVOffset=part.endUVOffset;
		}

		public MeshPart(TrackProfile.Profile.Part p,Transform root)
		{
			_profilePart=p;
			var go=new GameObject(root.name+"_part");
			_mesh=new Mesh();
			_mesh.name=go.name+"_mesh";
			go.AddComponent<MeshFilter>().sharedMesh=_mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = p.material;
			go.AddComponent<TrackSegmentRenderer>();
			go.layer = root.gameObject.layer;
			transform=go.transform;
			// A zero local placement makes the child's space equal the segment's, so vertices
			// built in segment space need no conversion.
			transform.parent=root;
			transform.localPosition=Vector3.zero;
			transform.localRotation=Quaternion.identity;
		}

		public void Refresh(TrackSegment ts, TrackSegment previous, TrackSegment firstSegment, int partIndex, int lCount, bool lastSegmentOfLoopedTrack, float spacing)
		{
			var vCount=_profilePart.vertices.Count;
			List<Vector3> vs=new List<Vector3>();
			List<Vector2> uvs=new List<Vector2>();
			List<Vector2> uvs2=new List<Vector2>();
			List<int> tris=new List<int>();
			var tilt=false;

			// Straight and turn segments are forced to an absolute height of 0, which makes their
			// height delta minus absoluteStartHeight. The end snaps to the first segment only if
			// it already lies within 500 units of it.
			if(lastSegmentOfLoopedTrack)
			{
				var sStraight=ts.Settings as SegmentStraight;
				if(sStraight!=null)
				{
					sStraight.height.value=0;
					sStraight.height.absolute=true;
				}
				var sTurn=ts.Settings as SegmentTurn;
				if(sTurn!=null)
				{
					sTurn.height.value=0;
					sTurn.height.absolute=true;
				}
				var diff = ts.transform.TransformPoint(ts.Settings.Position(1))-firstSegment.transform.position;
				tilt=diff.magnitude<500;
			}

			if(previous!=null && partIndex<previous.MeshPartList.Count)
				MatchUVOffset(previous.MeshPartList[partIndex]);
			else
				initialUVOffset=0f;

			var sectionIndex = TrackSequence.Instance.SegmentIndex(ts);
			var totalSections = TrackSequence.Instance.Segments.Count;

			var connecting = false;
			var prevT = 0f;
			var prevDirection = Vector3.zero;
			// t runs from 0 to 1 inclusive in lCount steps; 21 samples give t = 0, 0.05, ... 1.
			for(int i=0;i<lCount;i++)
			{
				float t=1f*i/(lCount-1);
				var position = ts.Settings.Position(t);
				var vUp = ts.Settings.Up(t);
				var vRight = ts.Settings.Right(t);

				// World chord from the previous sample; on the first pass both points coincide, so
				// the chord is zero.
				var direction = (ts.WorldPosition(t, Vector2.zero)-ts.WorldPosition(prevT, Vector2.zero)).normalized;
				if(tilt && t==1)
				{
					position=transform.InverseTransformPoint(firstSegment.transform.position);
					vUp=transform.InverseTransformDirection(firstSegment.transform.TransformDirection(firstSegment.Settings.Up(0)));
					vRight=transform.InverseTransformDirection(firstSegment.transform.TransformDirection(firstSegment.Settings.Right(0)));
				}
				// The first section reuses the previous segment's end position and axes, converted
				// into this segment's space, so the two meshes meet without a gap.
				if(t==0 && previous!=null)
				{
					position=transform.InverseTransformPoint(previous.transform.TransformPoint(previous.Settings.Position(1)));
					vUp=transform.InverseTransformDirection(previous.transform.TransformDirection(previous.Settings.Up(1)));
					vRight=transform.InverseTransformDirection(previous.transform.TransformDirection(previous.Settings.Right(1)));
				}

				// From the third sample on, a turn of more than about 25.8 degrees between
				// successive chords (dot below 0.9) passes null instead of the triangle list for
				// that one section. The flag resets on the next sample.
				if(connecting)
				{
					connecting = false;
				}
				else if(i >= 2 && Vector3.Dot(direction, prevDirection) < 0.9f)
				{
					connecting = true;
				}

				_profilePart.AddSection((lCount-1)*spacing, initialUVOffset, ts.Settings.Length*t, sectionIndex, totalSections, position, vUp, vRight, vs, uvs, uvs2, connecting ? null: tris);
				prevT = t;
				prevDirection = direction;
			}
			// UV phase left for the next segment: start 0.25, length 100 and vTile 0.125 give
			// 12.75 % 1 = 0.75.
			endUVOffset = (initialUVOffset+ts.Settings.Length*_profilePart.vTile)%1f;

			// Clearing first stops the old triangles from indexing vertices that no longer exist
			// when the vertex count shrinks.
			_mesh.Clear();
			_mesh.SetVertices(vs);
			_mesh.SetUVs(0, uvs);
			_mesh.SetUVs(1, uvs2);
			_mesh.triangles=tris.ToArray();
			_mesh.RecalculateBounds();
			_mesh.RecalculateNormals();
			_mesh.RecalculateTangents();
		}
	}

	public int profileIndex = 0;
	public bool maintainRoll = false;
	public TrackSegmentSettings renderSettings = new TrackSegmentSettings();
	private List<MeshPart> mfList = new List<MeshPart>();
	private int _usedProfileIndex = -1;

	public List<MeshPart> MeshPartList
	{
		get
		{
			return mfList;
		}
	}

	public TrackProfile.Profile CurrentProfile
	{
		get
		{
			// An index past the end falls back to the last profile, so index 5 with 3 profiles
			// gives 2.
			return Profile.profiles[Mathf.Min(profileIndex, Profile.profiles.Count-1)];
		}
	}

	public float Spacing
	{
		get
		{
			// Per-segment settings win when set; otherwise the sequence's render settings apply.
			return renderSettings.spacing>0?renderSettings.spacing:Sequence.renderSettings.spacing;
		}
	}

	public TrackProfile Profile
	{
		get
		{
			return renderSettings.profile!=null?renderSettings.profile:Sequence.renderSettings.profile;
		}
	}

	protected ITrackSegment _settings;
	public ITrackSegment Settings
	{
		get
		{
			if (_settings == null) Init();
			return _settings;
		}
	}

	TrackSequence _sequence;

	protected TrackSequence Sequence
	{
		get
		{
			if (_sequence == null)
			{
				// Without a parent the lookup is not cached, so it is retried on the next read.
				if (transform.parent==null) return null;
				_sequence = transform.parent.GetComponent<TrackSequence>();
			}
			return _sequence;
		}
	}

	public Vector3 EndPointWorldPosition
	{
		get
		{
			return transform.TransformPoint(Settings.Position(1));
		}
	}

	public Vector3 EndPointWorldForward
	{
		get
		{
			// Forward is flattened to the horizontal plane before conversion, so the end heading
			// ignores slope.
			return transform.TransformDirection(Vector3.Scale(new Vector3(1, 0, 1), Settings.Forward(1)).normalized);
		}
	}

	public Vector3 EndPointWorldUp
	{
		get
		{
			// Returns the segment object's own up, not the curve's up at t = 1.
			return transform.up;
		}
	}

	public Vector3 WorldPosition(float t, Vector2 offset)
	{
		return transform.TransformPoint(Settings.Position(t) + Settings.Right(t) * offset.x + Settings.Up(t) * offset.y);
	}

	public Vector3 WorldPosition(float t, Vector3 offset)
	{
		// Axes are converted with TransformVector, so the segment's scale also scales the offsets.
		var v = transform.TransformVector(Settings.Forward(t));
		var u = transform.TransformVector(Settings.Up(t));
		var r = transform.TransformVector(Settings.Right(t));

		return transform.TransformPoint(Settings.Position(t)) + r * offset.x + v * offset.z + u * offset.y;
	}

	public Vector3 WorldPosition(float t, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight=false, float height=0)
	{
		var v = transform.TransformVector(Settings.Forward(t));
		var u = transform.TransformVector(Settings.Up(t));
		var r = transform.TransformVector(Settings.Right(t));

		var p = transform.TransformPoint(Settings.Position(t)) + r * offset.x + v * offset.z + u * offset.y;
		if(absoluteHeight)
		{
			p.y = height;
		}

		// A second offset follows in a level frame: world up, horizontal right perpendicular to
		// forward, and horizontal forward.
		r = -Vector3.Cross(v, Vector3.up).normalized;
		u = Vector3.up;
		v = Vector3.Cross(r, u).normalized;
		return p + r * worldUpOffset.x + v * worldUpOffset.z + u * worldUpOffset.y;
	}

	public int LengthVertexCount
	{
		get
		{
			// Sections along the segment: length 100 at spacing 5 gives 21.
			return Mathf.RoundToInt(Settings.Length / Spacing)+1;
		}
	}

	public int ColliderLengthVertexCount
	{
		get
		{
			// Uses the sequence spacing even when this segment overrides its own.
			return Mathf.RoundToInt(Settings.Length / Sequence.renderSettings.spacing)+1;
		}
	}

	public bool IsLastSegmentOfLoopedTrack
	{
		get
		{
			return Sequence.loop&&(Sequence.Segments[Sequence.Segments.Count-1]==this);
		}
	}

	protected virtual void Init()
	{

	}

	public virtual void Prepare()
	{

	}

	void Awake()
	{
	}

	public bool InitComponents()
	{
		if (Sequence == null)
			return false;

		// Children are rebuilt when forced, when no parts exist yet, or when profileIndex has
		// changed since the last build. Every child is removed, and its shared mesh is destroyed
		// with it.
		if (forceRefresh || mfList.Count==0 || _usedProfileIndex!=profileIndex)
		{
			while(transform.childCount>0)
			{
				var c = transform.GetChild(0);
				c.parent=null;
				DestroyImmediate(c.GetComponent<MeshFilter>().sharedMesh);
				DestroyImmediate(c.gameObject);
			}
			mfList.Clear();

			_usedProfileIndex=profileIndex;
			var profile = TrackSequence.Instance.renderSettings.profile;
			foreach(var p in CurrentProfile.parts)
			{
				mfList.Add(new MeshPart(p, transform));
			}
		}
		return true;
	}

	public void RebuildForEditor()
	{
		InitComponents();
		if (Sequence != null)
			Sequence.RebuildForEditor(this);
		else
			Debug.LogError("No sequence for " + name);
	}

	public void RebuildMesh(TrackSegment previous=null)
	{
		if (!InitComponents())
			return;
		// previous lets the first section join the segment before this one, and firstSegment lets
		// a looped track's last segment close onto the start.
		var firstSegment = Sequence.Segments[0];

		for (int i = 0; i < mfList.Count; ++i)
		{
			mfList[i].Refresh(this, previous, firstSegment, i, LengthVertexCount, IsLastSegmentOfLoopedTrack, Spacing);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.matrix = transform.localToWorldMatrix;
		// Draws the end frame in segment space, 5 units per axis: up in green, right in red,
		// forward in blue.
		Gizmos.DrawLine(Settings.Position(1), Settings.Position(1) + 5 * Settings.Up(1));
		Gizmos.color = Color.red;
		Gizmos.DrawLine(Settings.Position(1), Settings.Position(1) + 5 * Settings.Right(1));
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(Settings.Position(1), Settings.Position(1) + 5 * Settings.Forward(1));
	}




}

[Serializable]
public class TrackSegmentSettings
{
	public TrackProfile profile;
	public float spacing = 5;
}
