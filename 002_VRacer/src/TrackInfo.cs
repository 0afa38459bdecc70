/*
 * Builds a closed loop of track samples (AiData) from a ribbon mesh, whose UV x separates left and
 * right edge vertices and whose UV y orders them along the track, and then answers position
 * queries against that loop. The constructor pairs left and right vertices by sorted rank and
 * derives each sample's center, right, forward, up, half width and distance from the start line.
 * It then drops coincident samples and can resample to even spacing. Most queries first find a
 * nearest sample, where a hint narrows the search, and then interpolate toward the next sample,
 * with indices wrapping modulo Count. BuildNewApex reads each sample's raceLine to place the apex
 * lanes that GetAIHelper and the gizmos use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrackInfo
{
	/// <summary>
	/// Ordered samples forming a loop; index 0 is the start line, where lengthFromStartLine is 0.
	/// </summary>
	public List<AiData> _aiData = new List<AiData>();

	/// <summary>
	/// Cached loop length, set by the constructor; Length rebuilds it only while it is not
	/// positive.
	/// </summary>
	protected float _length;

	/// <summary>
	/// Adding Count before the modulo lets indices down to -Count wrap: with 100 samples,
	/// Center(-3) reads sample 97, which BuildNewApex relies on for i - 3.
	/// </summary>
	public Vector3 Center(int i) => _aiData[(i + _aiData.Count) % _aiData.Count].center;
	public Vector3 RightBorderDirection(int i) => _aiData[(i + _aiData.Count) % _aiData.Count].right;
	/// <summary>
	/// Only wraps non-negative indices; a negative i gives a negative remainder and an out-of-range
	/// index.
	/// </summary>
	public AiData AiDataInfo(int i) => _aiData[i % _aiData.Count];
	public float Length
	{
		get
		{
			if (_length <= 0)
			{
				// Sums only the gaps between consecutive samples, leaving out the closing gap from
				// the last sample back to the first, the same total the constructor stores.
				for (int i = 0; i < Count - 1; ++i)
				{
					_length += (_aiData[i].center - _aiData[i + 1].center).magnitude;
				}
			}
			return _length;
		}
	}
	public int Count => _aiData?.Count ?? 0;

	public TrackInfo(MeshFilter trackCurve, bool reverse, bool swapXaxis = false, bool resample = false)
	{
		var mesh = trackCurve.GetComponent<MeshFilter>().sharedMesh;
		var vertices = mesh.vertices;
		var uvs = mesh.uv;
		List<VertexInfo> infoLeft = new List<VertexInfo>();
		List<VertexInfo> infoRight = new List<VertexInfo>();

		for (int i = 0; i < vertices.Length; i++)
		{
			var pos = trackCurve.transform.TransformPoint(vertices[i]);
			// UV x below 0.5 marks left-edge vertices; positions are taken in world space.
			if (uvs[i].x < 0.5f)
			{
				infoLeft.Add(new VertexInfo(pos, uvs[i]));
			}
			else
			{
				infoRight.Add(new VertexInfo(pos, uvs[i]));
			}
		}

		// Sorting both sides by UV y makes rank i on each side the same cross-section; reverse
		// flips the driving direction.
		infoLeft.Sort((x, y) => reverse ? y.uv.y.CompareTo(x.uv.y) : x.uv.y.CompareTo(y.uv.y));
		infoRight.Sort((x, y) => reverse ? y.uv.y.CompareTo(x.uv.y) : x.uv.y.CompareTo(y.uv.y));

		_aiData = new List<AiData>();
		{
			// Pairs only up to the shorter side, so extra vertices on the longer side are ignored.
			int minSize = Mathf.Min(infoLeft.Count, infoRight.Count);
			for (int i = 0; i < minSize; i++)
			{
				var data = new AiData();
				data.center = (infoLeft[i].position + infoRight[i].position) / 2;
				_aiData.Add(data);
			}
		}

		// Right points at the right-edge vertex unless exactly one of reverse and swapXaxis is
		// set, in which case it points at the left-edge vertex.
		bool swapAxis = reverse;
		if (swapXaxis)
		{
			swapAxis = !swapAxis;
		}

		float distAccu = 0;
		for (int i = 0; i < Count; i++)
		{
			if (i > 0)
			{
				distAccu += (_aiData[i].center - _aiData[(i - 1)].center).magnitude;
			}

			_aiData[i].right = ((swapAxis ? infoLeft[i].position : infoRight[i].position) - _aiData[i].center).normalized;
			// Aims two samples ahead, wrapping, so the last two samples look across the start
			// line.
			_aiData[i].forward = (_aiData[(i + 2) % Count].center - _aiData[i].center).normalized;
			_aiData[i].up = Vector3.Cross(_aiData[i].forward, _aiData[i].right).normalized;
			_aiData[i].halfWidth = (infoLeft[i].position - infoRight[i].position).magnitude / 2;
			// Distance accumulated from sample 0, so sample 0 stays at 0 and the values increase
			// with the index.
			_aiData[i].lengthFromStartLine = distAccu;
		}

		_length = distAccu;

		for (int i = 0; i < Count; i++)
		{
			// Removes a sample whose center coincides with the next one; the i-- re-checks the
			// sample that slid into this index.
			if ((_aiData[i].center - _aiData[(i + 1) % Count].center).sqrMagnitude < Mathf.Epsilon)
			{
				_aiData.RemoveAt(i);
				i--;
			}
		}

		if (resample)
		{
			_aiData = Resample(5f);
		}
	}

	public static void ComputeCurvatureOnRaceline(List<AiData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			// The three points start at sample i, yet the radius is stored on sample i, not on the
			// middle point.
			Vector3 prev = data[i].RaceLinePosition;
			Vector3 current = data[(i + 1) % data.Count].RaceLinePosition;
			Vector3 next = data[(i + 2) % data.Count].RaceLinePosition;
			Vector3 right = data[i].RightBorderPosition;
			data[i].radiusOnRaceLine = MathUtils.ComputeRotationRadius(prev, current, next, right);
		}
	}

	public static void ComputeCurvatureOnCenterLine(List<AiData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			Vector3 prev = data[i].center;
			Vector3 current = data[(i + 1) % data.Count].center;
			Vector3 next = data[(i + 2) % data.Count].center;
			Vector3 right = data[i].RightBorderPosition;
			data[i].radiusOnCenter = MathUtils.ComputeRotationRadius(prev, current, next, right);
			// Left turn when the cross product of the two successive directions points against the
			// middle sample's up.
			data[i].turnLeft = Vector3.Dot(Vector3.Cross(current - prev, next - current), data[(i + 1) % data.Count].up) < 0;
		}
	}

	/// <summary>
	/// Reduces the number of segment we need to compute.
	/// returns a list of resampled data.
	/// </summary>
	public List<AiData> Resample(float spacing, Dictionary<int, int> _mappingFromPreviousToResampled = null)
	{
		//Compute a compatible spacing
		if (Length % spacing < spacing / 2)
		{
			// Makes Length an integer multiple of spacing, rounding the count to the nearest
			// whole: Length 101 with spacing 5 gives 101/20 = 5.05, while Length 103 gives 103/21
			// ≈ 4.905.
			spacing = Length / Mathf.FloorToInt(Length / spacing);
		}
		else
		{
			spacing = Length / (Mathf.FloorToInt(Length / spacing) + 1);
		}

		List<AiData> ret = new List<AiData>();
		ret.Add(_aiData[0]);

		int previousIndex = 0;
		float previousLength = 0;
		if (_mappingFromPreviousToResampled != null)
			_mappingFromPreviousToResampled[0] = 0;
		// Walks every original segment, including the closing one, because currentIndex wraps to 0
		// when previousIndex reaches Count.
		while (previousIndex < _aiData.Count)
		{
			previousIndex++;
			int currentIndex = previousIndex % _aiData.Count;
			float precedingSegmmentMinLength = previousLength;
			previousLength += (_aiData[currentIndex].center - _aiData[(previousIndex - 1)].center).magnitude;

			// Emits one sample for each multiple of spacing that falls inside this segment, with
			// factor as the fraction along it: segment from 10 to 16 and spacing 5 gives factor
			// (15 - 10) / 6 ≈ 0.83.
			while ((ret.Count) * spacing <= previousLength)
			{
				float factor = (ret.Count * spacing - precedingSegmmentMinLength) / (previousLength - precedingSegmmentMinLength);
				AiData current = _aiData[previousIndex - 1];
				AiData next = _aiData[currentIndex];
				ret.Add(AiData.Lerp(current, next, precedingSegmmentMinLength, previousLength, factor));
			}
			if (_mappingFromPreviousToResampled != null)
				_mappingFromPreviousToResampled[previousIndex] = ret.Count - 1;
		}

		// Drops a final sample lying within half a spacing of the first, so the loop seam holds no
		// near-duplicate, and repoints the mapping to the sample before.
		if ((ret[0].center - ret[ret.Count - 1].center).magnitude < spacing / 2)
		{
			if (_mappingFromPreviousToResampled != null && _mappingFromPreviousToResampled[previousIndex] == ret.Count - 1)
			{
				_mappingFromPreviousToResampled[previousIndex] = ret.Count - 2;
			}
			ret.RemoveAt(ret.Count - 1);
		}
		if (_mappingFromPreviousToResampled != null)
			Debug.Log("Before resampling, count = " + _aiData.Count);
		return ret;
	}

	/// <summary>
	/// Build the segments for AI trajectory
	/// </summary>
	/// <param name="borderSecurity">Reduce the invidual span for apexes</param>
	public void BuildNewApex(AnimationCurve aiWidth, AnimationCurve aiOffset, float borderSecurity = 0.1f)
	{
		const float orthoOffset = 0.3f;
		
		for (int i = 0; i < Count; i++)
		{
			// The curves are evaluated with the sample index as their time, so their keys are in
			// sample units; the defaults are width 0.25 and offset 0.5.
			float width = aiWidth != null ? aiWidth.Evaluate(i) : 0.25f;
			
			float offset = aiOffset != null ? aiOffset.Evaluate(i) : 0.5f;
			
			// Band in cross-track units, where 0 is the left border and 1 the right, as used by
			// the apex formula below.
			float aiLow = _aiData[i].raceLine - width;
			float aiHigh = _aiData[i].raceLine + width;
			// Shifts the band rather than shrinking it to stay inside the margins: raceLine 0.2,
			// width 0.25 and security 0.1 give -0.05..0.45, which becomes 0.1..0.6.
			if (aiLow < borderSecurity)
			{
				aiHigh += borderSecurity - aiLow;
				aiLow = borderSecurity;
			}
			if (aiHigh > 1 - borderSecurity)
			{
				aiLow -= aiHigh - (1 - borderSecurity);
				aiHigh = 1 - borderSecurity;
			}
			Vector3 v1 = (Center(i) - Center(i - 3)).normalized;
			Vector3 v2 = (Center(i + 3) - Center(i)).normalized;

			float angle = Vector3.Dot(v1, v2);
			Vector3 turnAxis = Vector3.Cross(v1, v2);
			// Flipping the axis to a non-negative y makes the sign of sideOffset depend on whether
			// the turn goes left or right.
			if (turnAxis.y < 0) turnAxis = -turnAxis;

			// Nearly straight stretches (dot above 0.995) get no shift; otherwise the shift is
			// clamped to ±2·borderSecurity.
			float sideOffset = Mathf.Clamp(angle > 0.995f ? 0f : Vector3.Dot(Vector3.Cross(turnAxis, v1), v2), -2f * borderSecurity, 2 * borderSecurity);

			aiLow += sideOffset;
			aiHigh += sideOffset;

			for (int j = 0; j < AiData.apexCount; ++j)
			{
				// Spreads the lanes evenly from aiLow to aiHigh, shifts them all by offset - 0.5
				// and lifts them by orthoOffset along up; apexCount must be at least 2.
				_aiData[i].apex[j] = _aiData[i].LeftBorderPosition + (_aiData[i].RightBorderPosition - _aiData[i].LeftBorderPosition) * (offset - 0.5f + Mathf.Lerp(aiLow, aiHigh, j * 1f / (AiData.apexCount - 1))) + orthoOffset * _aiData[i].up;
			}
		}
	}

	#region utils functions
	public float GetSpeedFromGearSettings(int i) => _aiData[i].speed;

	public int NearestTrackSegment(Vector3 position, int hint = -1)
	{
		int val = 0;
		// A hinted search succeeds when one of the 11 samples around the hint scores under 2000.
		if (hint >= 0)
		{
			val = HintedNearest(position, hint);
			if (val >= 0) return val;
		}

		float dist = 100000;
		// Coarse scan of every fifth sample, then the hinted search refines around the best one; a
		// full scan runs only when the refinement finds nothing.
		for (int i = 0; i < Count; i += 5)
		{
			var tmp = PositiveDistance(i, position);
			if (tmp < dist)
			{
				dist = tmp;
				val = i;
			}
		}
		hint = val;

		val = HintedNearest(position, hint);
		if (val < 0)
		{
			dist = 10000000;
			for (int i = 0; i < Count; i++)
			{
				var tmp = PositiveDistance(i, position);
				if (tmp < dist)
				{
					dist = tmp;
					val = i;
				}
			}
		}

		return val;
	}

	private float PositiveDistance(int i, Vector3 pos)
	{
		var d = _aiData[i];
		// Squared distance, but only to samples the position is at or ahead of; samples behind
		// score 10000, which is above HintedNearest's 2000 limit, so they never win there.
		return d.LocalZ(pos) >= 0 ? (pos - d.center).sqrMagnitude : 10000;
	}

	private int HintedNearest(Vector3 position, int hint)
	{
		float minDist = 2000;
		int val = -1;
		// Scans hint+5 down to hint-5 with wraparound; returns -1 when no sample lies within
		// squared distance 2000, about 44.7 units.
		for (int i = hint + 5; i >= hint - 5; i--)
		{
			int index = (i + _aiData.Count) % _aiData.Count;
			float tmp = PositiveDistance(index, position);
			if (tmp < minDist)
			{
				minDist = tmp;
				val = index;
			}
		}
		return val;
	}

	/// <summary>
	/// Get progress in meters from startLine (z = 0)
	/// </summary>
	public float ProgressFromStartLineInMeters(Vector3 position, int nearestTrackSegment, out float offSet)
	{
		var A = _aiData[nearestTrackSegment];
		int nextIndex = (nearestTrackSegment + 1) % _aiData.Count;
		var B = _aiData[nextIndex];

		float AlocalZ = A.LocalZ(position);
		float BlocalZ = B.LocalZ(position);

		// Fraction where the position's local z passes from A to B: A z 2 and B z -6 give 2/8 =
		// 0.25.
		float lerp = AlocalZ / (AlocalZ - BlocalZ);
		var ret = Mathf.Lerp(A.lengthFromStartLine,
				nextIndex > 0 ? B.lengthFromStartLine : _length,
				lerp);
		offSet = Mathf.Lerp(OffsetFromBorder(position, nearestTrackSegment),
			OffsetFromBorder(position, nextIndex), lerp);
		return ret;
	}

	/// <summary>
	/// Return the proximity segment from the given position
	/// </summary>
	public float NearestTrackSegmentDetailed(Vector3 position, int hint = -1)
	{
		int segment = NearestTrackSegment(position, hint);
		float dist = _aiData[segment].SignedDetailedDistanceFromSegment(position);
		float length = (_aiData[(segment + 1) % Count].center - _aiData[segment].center).magnitude;
		// A segment shorter than 0.1 is measured to the sample two ahead instead, keeping the
		// divisor away from zero.
		if (length < 0.1f)
		{
			length = (_aiData[(segment + 2) % Count].center - _aiData[segment].center).magnitude;
		}
		dist /= length;
		// Fractional index, clamped to one segment either way and wrapped into 0..Count.
		float ret = segment + Mathf.Clamp(dist, -1, 1);
		if (ret < 0)
		{
			ret += Count;
		}
		if (ret >= Count)
		{
			ret -= Count;
		}
		return ret;
	}

	/// <summary>
	/// Position in current segment between 0 and 1
	/// </summary>
	public float NormalizedPositionOnNearestSegment(Vector3 position, int hint = -1)
	{
		int segment = NearestTrackSegment(position, hint);
		return _aiData[segment].NormalizedPositionOnSegment(position);
	}


	public float OffsetFromBorder(Vector3 position, int segment)
	{
		return _aiData[segment].PositionToSegmentOffset(position);
	}

	public float LengthOnTrack(Vector3 start, Vector3 end)
	{
		int currentSegment = NearestTrackSegment(start);
		float side = _aiData[currentSegment].PositionToSegmentOffset(start);
		// Snaps the start to whichever border it is nearer, so the path follows that border.
		side = side > 0.5f ? 1 : 0;
		int endSegment = NearestTrackSegment(end);
		float ret = 0;
		List<Vector3> debugSegments = new List<Vector3>();
		Vector3 previous = start;
		debugSegments.Add(previous);
		// Sums straight hops through the border point of each sample, with the last hop going to
		// end itself; start and end at the same sample give 0.
		while (currentSegment != endSegment)
		{
			currentSegment = (currentSegment + 1) % _aiData.Count;
			Vector3 current = (currentSegment == endSegment) ? end : _aiData[currentSegment].SegmentOffsetToPosition(side, true);
			ret += (current - previous).magnitude;
			previous = current;
			debugSegments.Add(previous);
		}

		return ret;
	}

	/// <summary>
	/// Return the signed distance from (towards right) center spline
	/// </summary>
	public float DistanceFromBorder(Vector3 position, int hint = -1)
	{
		int val = NearestTrackSegment(position, hint);
		return _aiData[val].DistanceFromSegment(position);
	}

	public float IsCuttingCurve(Vector3 position, int hint = -1)
	{
		int val = NearestTrackSegment(position, hint);
		return Mathf.Abs(_aiData[val].SignedDistanceFromSegment(position));
	}

	public float SignedDistanceFromTrackCenter(Vector3 position, int hint = -1)
	{
		int val = NearestTrackSegment(position, hint);
		return _aiData[val].SignedDistanceFromSegment(position);
	}

	/// <summary>
	/// Compute the required inputs (position and rotation) to follow a specified trajectory, each trajectory have several ways to target (progress) 
	/// </summary>
	public void GetAIHelper(int trackSegmentIndex, int apex, BikeData tmp)
	{
		trackSegmentIndex = (trackSegmentIndex + Count) % Count;
		// Heading toward the same lane two samples ahead; up is rebuilt from it and the sample's
		// right vector.
		var dist = _aiData[(trackSegmentIndex + 2) % (Count)].apex[apex] - _aiData[trackSegmentIndex].apex[apex];
		var up = Vector3.Cross(dist, _aiData[trackSegmentIndex].right).normalized;
		var rot = Quaternion.LookRotation(dist, up);
		tmp.SetValues(_aiData[trackSegmentIndex].apex[apex], rot);
		tmp.speed = _aiData[trackSegmentIndex].speed;
	}

	public void NearestRestartPosition(Vector3 lastValidPosition, out Vector3 position, out Vector3 forward)
	{
		int nearest = NearestTrackSegment(lastValidPosition);
		// Steps five samples back without wrapping; near the start it clamps to sample 1.
		nearest = Mathf.Max(1, nearest - 5);
		position = _aiData[nearest].center;
		nearest = (nearest + 1) % Count;
		Vector3 after = _aiData[nearest].center;
		forward = after - position;
		// Forward is flattened to the horizontal plane before normalizing.
		forward.y = 0;
		forward = forward.normalized;
	}

	public void RestartPositionAfterStartLine(out Vector3 position, out Vector3 forward)
	{
		int nearest = 5;
		position = _aiData[nearest].center;
		nearest = (nearest + 1) % Count;
		Vector3 after = _aiData[nearest].center;
		forward = after - position;
		forward.y = 0;
		forward = forward.normalized;
	}

	public float EvaluateDistance(Opponent a, Opponent b)
	{
		if (a == null || b == null) return 0;
		// Scales the progress difference by the average sample spacing Length / Count, which
		// treats Full as measured in samples.
		return (a.bike.progress.Full - b.bike.progress.Full) * Length / Count;
	}

	public Vector3 GetBorderPosition(int segment, float offset, bool clamp = true)
	{
		// Pulls the offset 0.3 toward the middle: 0.9 becomes 0.6 and 0.1 becomes 0.4.
		float orthoOffset = offset > 0.5f ? offset - 0.3f : offset + 0.3f;
		return _aiData[segment % _aiData.Count].SegmentOffsetToPosition(orthoOffset, clamp);
	}

	public Vector3 GetPosition(int segment, float sideOffset)
	{
		return _aiData[segment % _aiData.Count].SegmentOffsetToPosition(sideOffset, false);
	}
	#endregion

	/// <summary>
	/// Expensive
	/// length should be in meters
	/// </summary>
	public Vector3 GetPositionFromLength(float length, out Vector3 up, out Vector3 forward, bool useRaceline = false, float side = 0.5f)
	{
		up = Vector3.up;
		forward = Vector3.forward;

		// Needs the length the constructor computes; without it, a warning is logged and the
		// origin returned.
		if (_length <= 0)
		{
			Debug.LogError("Track is not initialized properly");
			return Vector3.zero;
		}

		float clampedLength = ClampedLength(length);
		if (clampedLength == 0)
		{
			up = _aiData[0].up;
			forward = _aiData[0].forward;
			return _aiData[0].center;
		}

		// Binary search for the last sample whose distance is at most clampedLength; i1 equal to
		// Count stands for the closing segment, which ends at _length.
		int i0 = 0, i1 = _aiData.Count;
		while (i1 - i0 > 1)
		{
			int middle = (i0 + i1) / 2;
			if (_aiData[middle].lengthFromStartLine > clampedLength)
			{
				i1 = middle;
			}
			else
			{
				i0 = middle;
			}
		}
		//invariant : aiData[i0].lengthFromStartLine <= clampedLength <= aiData[i1%count].lengthFromStartLine
		var d0 = _aiData[i0];
		var d1 = _aiData[i1 % _aiData.Count];

		var lengthRatio = (clampedLength - d0.lengthFromStartLine) /
			((i1 == _aiData.Count ? _length : d1.lengthFromStartLine) - d0.lengthFromStartLine);
		up = Vector3.Slerp(d0.up, d1.up, lengthRatio);
		forward = Vector3.Lerp(d0.forward, d1.forward, lengthRatio);

		// Up is slerped and forward lerped, then the pair is re-orthogonalized through right.
		var right = Vector3.Cross(up, forward).normalized;
		up = Vector3.Cross(forward, right).normalized;

		if (useRaceline)
		{
			side = Mathf.Lerp(d0.raceLine, d1.raceLine, lengthRatio);
		}

		// An exact 0.5 takes the centers directly, skipping the border interpolation.
		if (side == 0.5f)
		{
			return Vector3.Lerp(d0.center, d1.center, lengthRatio);
		}
		var sidePos0 = Vector3.Lerp(d0.LeftBorderPosition, d0.RightBorderPosition, side);
		var sidePos1 = Vector3.Lerp(d1.LeftBorderPosition, d1.RightBorderPosition, side);
		return Vector3.Lerp(sidePos0, sidePos1, lengthRatio);
	}

	private float ClampedLength(float length)
	{
		// Wraps into 0.._length: with _length 1000, -50 becomes 950 and 2500 becomes 500.
		float clampedLength = length;
		while (clampedLength < 0) clampedLength += _length;
		while (clampedLength > _length) clampedLength -= _length;
		return clampedLength;
	}

	public float SignedDistanceOnTrack(float a, float b)
	{
		float d = b - a;
		while (d > _length / 2) d -= _length;
		while (d <= -_length / 2) d += _length;

		return d;
	}

	public float TimeAtMaxSpeed(int startSegment, int endSegment)
	{
		float ret = 0;
		int trackSegmentCount = endSegment - startSegment;
		while (trackSegmentCount < 0) trackSegmentCount += Count;
		for (int i = 0; i < trackSegmentCount; ++i)
		{
			// Sums from startSegment onwards. Speed is scaled by 3.6, which treats it
			// as km/h.
			float lengthDiff = _aiData[(startSegment + i + 1) % Count].lengthFromStartLine - _aiData[(startSegment + i) % Count].lengthFromStartLine;
			//lengthDiff is negative for the length between : track end => track start
			if (lengthDiff > 0)
			{
				// A 10 m gap at speed 72 adds 10 / 72 * 3.6 = 0.5.
				ret += lengthDiff / (_aiData[(startSegment + i) % Count].speed) * 3.6f;
			}
		}

		return ret;
	}

	public int NearestSegmentFromLength(float length)
	{
		float clampedLength = ClampedLength(length);
		if (clampedLength == 0) return 0;

		// Same search as GetPositionFromLength, returning the sample at or before the length.
		int i0 = 0, i1 = _aiData.Count;
		while (i1 - i0 > 1)
		{
			int middle = (i0 + i1) / 2;
			if (_aiData[middle].lengthFromStartLine > clampedLength)
			{
				i1 = middle;
			}
			else
			{
				i0 = middle;
			}
		}
		//invariant : aiData[i0].lengthFromStartLine <= clampedLength <= aiData[i1%count].lengthFromStartLine
		return i0;
	}

	public void Position(float progress, out Vector3 position, out Vector3 forward, float sideOffset = 0.5f)
	{
		// Progress is a fraction of the loop: Count 200 and progress 0.4175 give index 83.5,
		// halfway between samples 83 and 84.
		float exactIndex = Count * progress;
		// Progress 1 clamps to the last sample, whose fraction is then 0.
		int baseIndex = Mathf.Min(Count - 1, Mathf.FloorToInt(exactIndex));
		position = Vector3.Lerp(_aiData[baseIndex].center, _aiData[(baseIndex + 1) % _aiData.Count].center, exactIndex - Mathf.FloorToInt(exactIndex));
		int nextIndex = (baseIndex + 2) % (Count);
		var target = _aiData[nextIndex].center;
		forward = target - position;
		forward.y = 0;
		forward = forward.normalized;
		if (sideOffset != 0.5f)
		{
			var left = Vector3.Lerp(_aiData[baseIndex].LeftBorderPosition, _aiData[(baseIndex + 1) % _aiData.Count].LeftBorderPosition, exactIndex - Mathf.FloorToInt(exactIndex));
			var right = Vector3.Lerp(_aiData[baseIndex].RightBorderPosition, _aiData[(baseIndex + 1) % _aiData.Count].RightBorderPosition, exactIndex - Mathf.FloorToInt(exactIndex));

			position = Vector3.Lerp(left, right, sideOffset);
		}
	}

	public Vector3 GetUp(float progress)
	{
		float exactIndex = Count * progress;
		int baseIndex = Mathf.Min(Count - 1, Mathf.FloorToInt(exactIndex));
		return Vector3.Cross((_aiData[baseIndex].center - _aiData[baseIndex].RightBorderPosition), _aiData[baseIndex].forward).normalized;
	}

	public Vector3 GetForward(float progress)
	{
		float exactIndex = Count * progress;
		int baseIndex = Mathf.Min(Count - 1, Mathf.FloorToInt(exactIndex));
		return _aiData[baseIndex].forward;
	}

	public Vector3 GetRight(float progress)
	{
		float exactIndex = Count * progress;
		int baseIndex = Mathf.Min(Count - 1, Mathf.FloorToInt(exactIndex));
		return (_aiData[baseIndex].RightBorderPosition - _aiData[baseIndex].center).normalized;
	}

	public void GetMinSpawnPositionInFront(float progressFromStartLineInMeters, out Vector3 lPos, out Vector3 rPos, out Vector3 raceLinePosition, out Vector3 forward, out Vector3 up)
	{
		int prevIndex = NearestSegmentFromLength(progressFromStartLineInMeters);
		raceLinePosition = _aiData[prevIndex].RaceLinePosition;
		lPos = _aiData[prevIndex].LeftBorderPosition;
		rPos = _aiData[prevIndex].RightBorderPosition;
		// Forward follows the left border toward the next sample.
		forward = (_aiData[(prevIndex + 1) % _aiData.Count].LeftBorderPosition - lPos);
		forward = forward.normalized;
		up = Vector3.Cross(forward, (rPos - lPos).normalized);
	}

	#region debug
	/// <summary>
	/// Draws the apex lanes in green, the right border shaded by sample index, and a blue line
	/// across sample 0 to mark the start line.
	/// </summary>
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		for (int i = 0; i < AiData.apexCount; ++i)
		{
			DrawApex(i);
		}
		for (int i = 0; i < Count; ++i)
		{
			Gizmos.color = new Color(0, i * 1f / Count, 1, 1);
			Gizmos.DrawLine(_aiData[i].RightBorderPosition, _aiData[(i + 1) % Count].RightBorderPosition);
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(_aiData[0].RightBorderPosition, _aiData[0].center);
	}

	public void DrawRange(int start, int end, Vector3 viewPosition)
	{
		if (_aiData.Count == 0) return;
		Gizmos.DrawLine(viewPosition, _aiData[start % _aiData.Count].center);
		Gizmos.DrawLine(viewPosition, _aiData[end % _aiData.Count].center);
		// Draws from start to end with indices wrapped, so end may pass Count; both must be
		// non-negative.
		for (int i = start; i < end; i++)
		{
			Gizmos.DrawLine(_aiData[i % _aiData.Count].center, _aiData[(i + 1) % _aiData.Count].center);
		}
	}

	private void DrawApex(int index)
	{
		for (int i = 0; i < Count; ++i)
		{
			Gizmos.DrawLine(_aiData[i].apex[index], _aiData[(i + 1) % Count].apex[index]);
		}
	}
	#endregion
}
