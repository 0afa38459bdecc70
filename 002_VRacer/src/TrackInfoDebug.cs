/*
 * Editor aid that finds this object's nearest track sample each frame, feeding the last result
 * back as the hint, shows its progress in meters and marks that sample with a gizmo.
 */
using UnityEngine;

// For live-debugging/gizmos viz (editor aid).

public class TrackInfoDebug : MonoBehaviour
{
	public int hint;
	public float progressFromStartLine;

	private void Update()
	{
		hint = Globals.Track.TrackInfo.NearestTrackSegment(transform.position, hint);
		progressFromStartLine = Globals.Track.TrackInfo.ProgressFromStartLineInMeters(transform.position, hint, out _);
	}

	private void OnDrawGizmosSelected()
	{
		if (JMonoSingleton<Globals>.Exists && Globals.Track != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(Globals.Track.TrackInfo.Center(hint), 0.5f);
		}
	}
}
