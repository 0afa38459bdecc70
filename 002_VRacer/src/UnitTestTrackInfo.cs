/*
 * Runs in edit mode to probe the track's TrackInfo. Every Update it makes sure a track is found
 * and prepared. It then measures the nearest segments and the on-track length between two marker
 * transforms. Gizmos show the position at lengthFromStart together with that position shifted by
 * each of the two returned offsets. A context-menu action times 10000 position lookups.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UnitTestTrackInfo : MonoBehaviour
{
	public float lengthFromStart = 10f;

	public float gizmoScale = 10f;

	public Track _track;

	public bool profileInPlayMode = true;

	public Transform exitPoint;

	public Transform reentryPoint;

	public int exitNearest;

	public int reentryNearest;

	public float lengthOnTrack;

	private Vector3 _result;

	[ContextMenu("FindTrack")]
	private void FindTrack()
	{
		// The track is fetched and prepared only while the field is null, so PrepareTrackInfo runs
		// once per Awake rather than every frame.
		if (_track == null)
		{
			_track = Globals.Track;
			_track.PrepareTrackInfo();
		}
	}

	private void Awake()
	{
		// Clearing the reference forces the next Update to fetch and prepare the track again.
		_track = null;
	}

	private void Update()
	{
		FindTrack();
		DebugLengthOnTrack();
	}

	[ContextMenu("DebugLengthOnTrack")]
	private void DebugLengthOnTrack()
	{
		// Both markers must be assigned; otherwise the previous results stay in the public fields.
		if (!(exitPoint == null) && !(reentryPoint == null))
		{
			TrackInfo trackInfo = _track.TrackInfo;
			exitNearest = trackInfo.NearestTrackSegment(exitPoint.position);
			reentryNearest = trackInfo.NearestTrackSegment(reentryPoint.position);
			lengthOnTrack = trackInfo.LengthOnTrack(exitPoint.position, reentryPoint.position);
		}
	}

	/// <summary>
	/// Runs 1000 lookups and discards the results; no code shown here calls it.
	/// </summary>
	private void ProfileSearchPerf()
	{
		Vector3 firstOffset;
		Vector3 secondOffset;
		for (int i = 0; i < 1000; i++)
		{
			_track.TrackInfo.GetPositionFromLength(lengthFromStart, out firstOffset, out secondOffset, false, 0.5f);
		}
	}

	[ContextMenu("Profile")]
	public void Profile()
	{
		Vector3 firstOffset;
		Vector3 secondOffset;
		Vector3 result = Vector3.zero;
		// Wall-clock timing with DateTime, so the measured time includes anything else the thread
		// does during the loop. The last result's x is logged alongside the elapsed milliseconds.
		DateTime now = DateTime.Now;
		for (int i = 0; i < 10000; i++)
		{
			result = _track.TrackInfo.GetPositionFromLength(lengthFromStart, out firstOffset, out secondOffset, false, 0.5f);
		}
		TimeSpan timeSpan = DateTime.Now.Subtract(now);
		Debug.Log("Time=" + timeSpan.TotalMilliseconds + "     v.x=" + result.x);
	}

	private void OnDrawGizmos()
	{
		if (!(_track == null))
		{
			Gizmos.color = Color.yellow;
			Vector3 firstOffset;
			Vector3 secondOffset;
			// The two out offsets are added to the base position, giving three cubes of size
			// gizmoScale: the base point and each offset point.
			Vector3 vector = _track.TrackInfo.GetPositionFromLength(lengthFromStart, out firstOffset, out secondOffset, false, 0.5f);
			Gizmos.DrawWireCube(vector, gizmoScale * Vector3.one);
			Gizmos.DrawWireCube(vector + secondOffset, gizmoScale * Vector3.one);
			Gizmos.DrawWireCube(vector + firstOffset, gizmoScale * Vector3.one);
		}
	}
}
