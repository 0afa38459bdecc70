/*
 * Moves an effect along the track toward the main bike. On enable it starts startDistanceMeters
 * ahead of the bike, wrapped to the track length. Each frame it moves back by speed times delta
 * time and is placed on the track on the bike's side. Once it passes behind the bike, it
 * deactivates after extinctionDelay.
 */
using System.Collections;
using UnityEngine;

public class TurboFx : MonoBehaviour
{
	public float startDistanceMeters = 100f;

	public float speedMetersPerSecond = 100f;

	public float extinctionDelay = 1f;

	private float _lengthFromStartLine;

	private float _trackLength;

	private int _hint = -1;

	private bool _extinct = false;

	private void OnEnable()
	{
		_extinct = false;
		if (!(Track.currentTrack == null))
		{
			_trackLength = Track.currentTrack.TrackInfo.Length;
			_lengthFromStartLine = Globals.MainBike.progress.ProgressFromStartLineInMeters + startDistanceMeters;
			while (_lengthFromStartLine >= _trackLength)
			{
				// With a 1000 m track, a bike at 950 and a 100 m start distance, the effect starts
				// at 1050 - 1000 = 50.
				_lengthFromStartLine -= _trackLength;
			}
		}
	}

	private void Update()
	{
		// Without a track on enable, the length stays 0 and Update does nothing.
		if (_trackLength <= 0f)
		{
			return;
		}
		_lengthFromStartLine -= speedMetersPerSecond * Time.deltaTime;
		if (_lengthFromStartLine < 0f)
		{
			// Passing the start line wraps the effect to the end of the track.
			_lengthFromStartLine += _trackLength;
		}
		if (!_extinct)
		{
			float delta = _lengthFromStartLine - Globals.MainBike.progress.ProgressFromStartLineInMeters;
			// The gap is wrapped into plus or minus half a lap. With a 1000 m track, the effect at
			// 10 and the bike at 990, delta -980 becomes +20, so the effect still counts as ahead.
			while (delta > _trackLength / 2f)
			{
				delta -= _trackLength;
			}
			while (delta < (0f - _trackLength) / 2f)
			{
				delta += _trackLength;
			}
			if (delta < 0f)
			{
				// The flag ensures only one extinction coroutine starts, while the effect keeps
				// moving until it is deactivated.
				_extinct = true;
				StartCoroutine(Extinction());
			}
		}
		Vector3 up;
		Vector3 forward;
		Vector3 positionFromLength = Track.currentTrack.TrackInfo.GetPositionFromLength(_lengthFromStartLine, out up, out forward, false, Globals.MainBike.progress.sideOnTrack);
		base.transform.position = positionFromLength;
		base.transform.LookAt(positionFromLength + forward, up);
	}

	private IEnumerator Extinction()
	{
		yield return new WaitForSeconds(extinctionDelay);
		base.gameObject.SetActive(value: false);
	}
}
