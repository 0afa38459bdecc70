/*
 * Each time it is enabled with placeAutomatically set, moves the camera to the track position
 * distance segments past the segment nearest its look-at target. It picks one of two lateral
 * values for GetPosition at random and raises the result by verticalOffset.
 */
using System;
using Cinemachine;
using UnityEngine;

public class CineMachineTVCam : CineMachineReplayBehaviour
{
    public bool placeAutomatically = true;
    private CinemachineComposer _composer;

    public int distance;
    public float verticalOffset;

    public override void Awake()
    {
        base.Awake();
        _composer = _vCam.GetCinemachineComponent<CinemachineComposer>();
    }

    private void OnEnable()
    {
        if (placeAutomatically)
        {
            int nearest = Track.currentTrack.NearestTrackSegment(_vCam.LookAt.position);
            transform.position = Track.currentTrack.TrackInfo.GetPosition(nearest + distance, UnityEngine.Random.value>0.5?1.5f:-0.5f) + verticalOffset * Vector3.up;
        }
    }
}
