/*
 * Alternates replay shots between cycling follow cameras and the track's placed cameras. Each
 * Update first counts down a timer that moves to the next follow camera. Then, whenever the track
 * view is no longer valid for the nearest segment, it picks a new track camera and randomly
 * decides whether to replace it with the follow camera.
 */
using System;
using Cinemachine;
using Meltetor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class CineMachineReplayManager : CineMachineReplayManagerBase
{
    public float followViewrefreshTimer = 4;
    public float overrideWithFollowViewProbability = 0.25f;
    [SerializeField] private int _interactiveViewIndex = -1;
    [SerializeField] private bool _currenViewIsFollowView = false;
    [SerializeField] private CinemachineVirtualCamera _currentVirtualCamera = null;

    private float _timer;
    
    public override void Update()
    {
        base.Update();
        RefreshCurrentFollowView();
        RefreshCurrentTrackView();
    }

    private void RefreshCurrentTrackView()
    {
        if (_trackDirectorView == null)
            return;
        
        if (_trackDirectorView.IsValid(_nearest))
            return;

        var currentTrackView = _trackDirectorView.Refresh(_nearest);

        if (currentTrackView != null)
        {
            _timer = followViewrefreshTimer;
        }

        // The follow camera wins when no track camera covers the segment, or otherwise with
        // probability overrideWithFollowViewProbability (25% by default).
        _currenViewIsFollowView = (currentTrackView == null) || UnityEngine.Random.value < overrideWithFollowViewProbability;
        RefreshView();
    }

    private void RefreshView()
    {
        ActualCamera = _currenViewIsFollowView ? _currentVirtualCamera : _trackDirectorView.Refresh(_nearest);
    }

    private void RefreshCurrentFollowView()
    {
        _timer -= Time.deltaTime;
        if (_timer < 0)
        {
            _timer = followViewrefreshTimer;
            SelectNextFollowView();
            // On the timer, the follow camera takes over only if it already holds the shot or no
            // track director view exists.
            if (_currenViewIsFollowView || _trackDirectorView == null)
                ActualCamera = _currentVirtualCamera;
        }
    }
    
    /// <summary>
    /// Draws at random until it gets a camera other than the current one; the modulo maps a random
    /// value of exactly 1 back to index 0.
    /// </summary>
    private void SelectRandomFollowView()
    {
        CinemachineVirtualCamera v = _currentVirtualCamera;
        while(v == _currentVirtualCamera)
            v = virtualViews[Mathf.FloorToInt(virtualViews.Length*UnityEngine.Random.value) % virtualViews.Length];

        _currentVirtualCamera = v;
    }
    
    private void SelectNextFollowView()
    {
        // Steps through the array in order and wraps around, so with three cameras index 2 moves
        // to 0; a current camera not in the array, including null at start, restarts at index 0.
        for(int i = 0; i < virtualViews.Length; i++)
        {
            if (virtualViews[i] == _currentVirtualCamera)
            {
                _currentVirtualCamera = virtualViews[(i + 1) % virtualViews.Length];
                return;
            }
        }
        _currentVirtualCamera = virtualViews[0]; 
    }
}
