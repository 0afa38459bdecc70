/*
 * Runs a hovering drone that scales up on spawn, follows the track ahead of the first opponent's
 * bike, drops a pooled mine every mineDropTime seconds for lifeSpan seconds, then shrinks and
 * removes itself. Start drives this lifetime, while FixedUpdate places the drone each physics
 * step. Both Dispose paths, timing out and Explode, take the drone out of MineAttackRaceState's
 * drone list before destroying it.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class NeonDrone : ReplayItem
{
	[SerializeField]
	private BikeEngine _bike;

	public float sineOffset;

	public float mineDropTime = 5f;

	public float lifeSpan = 20f;

	public Vector2 progressAheadOfBike = new Vector2(6f, 12f);

	public float forwardSineTime = 1f;

	public float sideSineTime = 1f;

	public float height = 2f;

	private float _currentSine;

	public Action OnExplode;

	private IEnumerator Start()
	{
		sineOffset = UnityEngine.Random.Range(0, 1);
		base.transform.localScale = 0.05f * Vector3.one;
		base.transform.DOScale(1f, 2f);
		_bike = OpponentManager.Instance.ReplayOrRaceOpponents[0].bike;
		Coroutine mines = StartCoroutine(DropMine());
		// Stopping the mine loop before the shrink means no mines drop while the drone scales
		// down.
		yield return new WaitForSeconds(lifeSpan);
		StopCoroutine(mines);
		base.transform.DOScale(0.05f, 2f);
		// Matches the 2-second shrink tween, so the object is destroyed once it is small.
		yield return new WaitForSeconds(2f);
		Dispose();
	}

	public void Explode()
	{
		if (OnExplode != null)
		{
			OnExplode();
		}
		Dispose();
	}

	private void Dispose()
	{
		MineAttackRaceState.Instance.Drones.Remove(this);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private IEnumerator DropMine()
	{
		while (true)
		{
			Mine mine = PickupManager.Instance.MinePool.Get().GetComponent<Mine>();
			mine.transform.position = base.transform.position;
			mine.transform.rotation = base.transform.rotation;
			mine.spawnFrame = PickupManager.Instance.frame;
			mine.gameObject.SetActive(value: true);
			yield return new WaitForSeconds(mineDropTime);
		}
	}

	private void FixedUpdate()
	{
		_currentSine += BikeAnimationController.ScaledfixedDeltaTime;
		// The cosine term runs from 0 to 1, so segmentsAhead swings between x and y; at
		// _currentSine 0 it is y, which is 12 by default.
		float segmentsAhead = Mathf.Lerp(progressAheadOfBike.x, progressAheadOfBike.y, 0.5f + 0.5f * Mathf.Cos(_currentSine / forwardSineTime));
		// Dividing by the segment count gives a lap fraction, and % 1 wraps it past the line: with
		// 100 segments, 95 + 12 gives 0.07.
		float lapFraction = (_bike.progress.ProgressOnLapInSegments + segmentsAhead) / Track.currentTrack.TrackInfo.Count % 1f;
		// The last argument oscillates between 0.1 and 0.9 on its own period, shifted by
		// sineOffset.
		Track.currentTrack.TrackInfo.Position(lapFraction, out var point, out var forward, 0.5f + 0.4f * Mathf.Cos((_currentSine + sineOffset) / sideSineTime));
		Vector3 targetPosition = point + height * Track.currentTrack.TrackInfo.GetUp(lapFraction);
		// Skips LookAt when the target barely moved, so the drone never tries to face its own
		// position.
		if ((targetPosition - base.transform.position).sqrMagnitude > 1E-05f)
		{
			base.transform.LookAt(targetPosition);
		}
		base.transform.position = targetPosition;
	}
}
