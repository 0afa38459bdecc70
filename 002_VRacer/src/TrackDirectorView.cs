/*
 * Chooses which track-placed camera covers the segment nearest the bike. The constructor retargets
 * each camera's Follow and LookAt to the bike root rig, disabling and remembering the old targets;
 * Dispose gives them back and turns them on again. Refresh keeps the current view while IsInRange
 * still holds for it. Otherwise it takes the first view in list order for which IsInRange(nearest)
 * holds.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class TrackDirectorView : IDirectorView
{
    private List<CineMachineSceneView> _raceTrackViews;
    /// <summary>
    /// Holds only targets that were replaced; a camera already aimed at the rig, or with no target,
    /// gets no entry, so Dispose leaves it alone.
    /// </summary>
    private readonly Dictionary<CineMachineSceneView, Transform> _previousFollows = new Dictionary<CineMachineSceneView, Transform>();
    private readonly Dictionary<CineMachineSceneView, Transform> _previousLookAts = new Dictionary<CineMachineSceneView, Transform>();
    private VCamPostFx _vcamPost;
    private CineMachineSceneView _currentTrackView;
    private bool _enablePostFx;

    public TrackDirectorView(List<CineMachineSceneView> list, Transform bikeRootRig)
    {
        // The list is kept by reference, so later changes to it are seen by Refresh and Dispose.
        _raceTrackViews = list;
        foreach (var sceneView in _raceTrackViews)
        {
            if (sceneView.VirtualCamera.Follow != null && sceneView.VirtualCamera.Follow != bikeRootRig)
            {
                // Each camera's replaced targets are remembered, and Dispose gives them back to that
                // camera.
                _previousFollows[sceneView] = sceneView.VirtualCamera.Follow;
                sceneView.VirtualCamera.Follow.gameObject.SetActive(false);
                sceneView.VirtualCamera.Follow = bikeRootRig;
            }

            if (sceneView.VirtualCamera.LookAt != null && sceneView.VirtualCamera.LookAt != bikeRootRig)
            {
                _previousLookAts[sceneView] = sceneView.VirtualCamera.LookAt;
                sceneView.VirtualCamera.LookAt.gameObject.SetActive(false);
                sceneView.VirtualCamera.LookAt = bikeRootRig;
            }
        }
    }

    public CinemachineVirtualCamera Refresh(int nearest)
    {
        // Keeping the current view while it is still in range stops a jump back to an earlier list
        // entry that overlaps it: if views A and B both cover segment 40 and B is current, B
        // stays.
        if (_currentTrackView != null && _currentTrackView.IsInRange(nearest))
            return _currentTrackView.VirtualCamera;

        _currentTrackView = FindTrackView(nearest);
        // When no view covers the segment, the current view and the cached post effects are
        // cleared and null is returned, which CineMachineReplayManager treats as a cue to use a
        // follow camera.
        _vcamPost = _currentTrackView != null ? _currentTrackView.GetComponent<VCamPostFx>() : null;
        return _currentTrackView != null ? _currentTrackView.VirtualCamera : null;
    }

    public CinemachineVirtualCamera Current
    {
        get { return _currentTrackView != null ? _currentTrackView.VirtualCamera : null; }
    }

    public bool IsValid(int nearest)
    {
        // Same test as Refresh's fast path, but it changes no state.
        return _currentTrackView != null && _currentTrackView.IsInRange(nearest);
    }

    public bool TrackViewsExist
    {
        get { return _raceTrackViews != null && _raceTrackViews.Count > 0; }
    }

    public string Name { get; set; }

    public bool inRace => true;

    private CineMachineSceneView FindTrackView(int nearest)
    {
        for (int i = 0; i < _raceTrackViews.Count; ++i)
        {
            if (_raceTrackViews[i].IsInRange(nearest))
            {
                return _raceTrackViews[i];
            }
        }

        return null;
    }

    public void Dispose()
    {
        foreach (var sceneView in _raceTrackViews)
        {
            Transform target;
            if (_previousFollows.TryGetValue(sceneView, out target))
            {
                sceneView.VirtualCamera.Follow = target;
                target.gameObject.SetActive(true);
            }

            if (_previousLookAts.TryGetValue(sceneView, out target))
            {
                sceneView.VirtualCamera.LookAt = target;
                target.gameObject.SetActive(true);
            }
        }
    }

    public bool EnablePostFx
    {
        get { return _enablePostFx; }
        set { _enablePostFx = value; }
    }

    public VCamPostFx PostInfo
    {
        get { return null; }
    }
}
