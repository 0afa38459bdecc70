/*
 * Approximates the inverse of WorldPosition. It samples centre-line points about every 10 units of
 * track length, where side 0.5 adds no width offset. A world position then maps back to a distance
 * through the nearest sample plus a projection onto the chord to the next sample.
 */
using UnityEngine;

public class TrackSequenceHelper
{
	ITrackSequence _ts;
	Vector3[] _precompute;

	public TrackSequenceHelper(ITrackSequence ts)
	{
		_ts = ts;
		int nbPrecomputes = Mathf.RoundToInt(_ts.Length/10);
		_precompute = new UnityEngine.Vector3[nbPrecomputes];
		for(int i=0; i<nbPrecomputes; ++i)
			_precompute[i] = _ts.WorldPosition (_ts.Length*i*1f/nbPrecomputes, Vector3.zero, 0.5f);
	}
	
	public float GetLengthOnTrack(Vector3 worldPosition)
	{
		float minDist = 1e9f;
		int minIndex = 0;
		for(int i=0; i<_precompute.Length; ++i)
		{
			var dist = (worldPosition - _precompute[i]).sqrMagnitude;
			if(dist < minDist)
			{
				minIndex = i;
				minDist = dist;
			}
		}
		// The projection can fall outside 0–1, and the last sample gets none. With Length 100, 10
		// samples are taken; nearest index 3 plus 0.4 gives 3.4 × 100 / 10 = 34.
		float foundLen = minIndex;
		if(minIndex < _precompute.Length-1)
		{
			Vector3 p1 = _precompute[minIndex];
			Vector3 p2 = _precompute[minIndex+1];
			foundLen += Vector3.Dot((worldPosition - p1), (p2-p1))/(p2-p1).sqrMagnitude;
		}
		return _ts.Length * foundLen * 1f/_precompute.Length;
	}
}
