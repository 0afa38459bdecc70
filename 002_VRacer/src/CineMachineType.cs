/*
 * Two director views. BasicDirectorView always returns the single camera it wraps and caches that
 * camera's VCamPostFx. AutoDirectorView supplies no camera; it serves only as the timing gate the
 * replay manager checks before an automatic switch.
 */
using Cinemachine;
using UnityEngine;

public class BasicDirectorView : IDirectorView
{
    private CinemachineVirtualCamera _view;
    private VCamPostFx _vcamPost;
    private bool _enablePostFx;

    public BasicDirectorView(CinemachineVirtualCamera view)
    {
        _view = view;
        _vcamPost = _view.GetComponent<VCamPostFx>();
    }

    public bool inRace => true;
    /// <summary>
    /// nearest is ignored; the wrapped camera is always returned.
    /// </summary>
    public CinemachineVirtualCamera Refresh(int nearest)
    {
        return _view;
    }

    public CinemachineVirtualCamera Current
    {
        get { return _view; }
    }

    public bool EnablePostFx
    {
        get { return _enablePostFx; }
        set { _enablePostFx = value; }
    }

    public string Name { get; set; }

    public VCamPostFx PostInfo
    {
        get { return _vcamPost; }
    }
}

public class AutoDirectorView : IDirectorView
{
    public string Name { get; set; }
    public bool inRace => true;
    public float switchTime = 3;
    public bool isActive;
    public float lastSwitchTime;

    private bool _enablePostFx;
    
    /// <summary>
    /// True once more than switchTime seconds have passed since lastSwitchTime: with switchTime 3
    /// and lastSwitchTime 10, it becomes true after Time.time passes 13.
    /// </summary>
    public bool CanSwitch
    {
        get { return Time.time - lastSwitchTime > switchTime; }
    }

    public CinemachineVirtualCamera Refresh(int nearest)
    {
        return null;
    }
    public CinemachineVirtualCamera Current
    {
        get { return null; }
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
