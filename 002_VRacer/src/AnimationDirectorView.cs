/*
 * Wraps an animated camera rig as a director view. The rig's virtual cameras are moved onto one
 * layer, which is the only layer its own disabled Unity camera renders. Each Refresh copies that
 * camera's field of view, position and rotation onto a separately created virtual camera, and that
 * virtual camera is what the view hands out.
 */
using Cinemachine;
using UnityEngine;

public class AnimationDirectorView : IDirectorView
{
    public AnimationDirectorView(GameObject anim, int layer)
    {
        _anim = anim;

        foreach (CinemachineVirtualCamera c in anim.GetComponentsInChildren<CinemachineVirtualCamera>(true))
        {
            c.gameObject.layer = layer;
        }

        _brainCam = anim.GetComponentInChildren<Camera>();
        // Example: layer 9 gives a mask of 512, so the rig camera sees only layer 9.
        _brainCam.cullingMask = 1 << layer;
        _brainCam.enabled = false;

        _vCam = new GameObject("_IntroVCam" + _brainCam.name).AddComponent<CinemachineVirtualCamera>();
        EnablePostFx = false;
    }

    private CinemachineVirtualCamera _vCam;
    private Camera _brainCam;

    private GameObject _anim;
    private bool _enablePostFx;

    public CinemachineVirtualCamera Current => _vCam;

    public string Name { get; set; }

    public bool inRace => false;

    /// <summary>
    /// The nearest argument is unused; the same _vCam is always returned, posed from the rig
    /// camera.
    /// </summary>
    public CinemachineVirtualCamera Refresh(int nearest)
    {
        _vCam.m_Lens.FieldOfView = _brainCam.fieldOfView;
        _vCam.transform.position = _brainCam.transform.position;
        _vCam.transform.rotation = _brainCam.transform.rotation;
        return _vCam;
    }

    public void Dispose()
    {
        Object.Destroy(_anim);
        Object.Destroy(_vCam.gameObject);
    }

    public bool EnablePostFx
    {
        get { return _enablePostFx; }
        set { _enablePostFx = value; }
    }

    public VCamPostFx PostInfo => null;
}
