/*
 * Base for replay camera managers. It owns the render camera, which starts disabled with rendering
 * off, and each Update targets the callback's texture unless in full screen. Photo mode pause
 * freezes time and disables the Cinemachine brain; StepOneFrame lets one fixed step run before
 * pausing again. RenderSuperSize captures a still rendered at four times the size.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class IReplayManager : JMonoBehaviour
{
    public Camera renderView;
    public delegate RenderTexture GetRenderTexture();
    public bool useFPSCameraInEditorWhenPaused;

    private TrackVisibility _tv;
    /// <summary>
    /// Update and RenderSuperSize call this callback, and Init here leaves it unset, so a derived
    /// manager must assign it before the component is enabled.
    /// </summary>
    protected GetRenderTexture _GetRT;
    [SerializeField] protected BikeEngine _trackedObject;
    public BikeEngine TrackedObject
    {
        get { return _trackedObject; }
    }
    [SerializeField] protected BikeEngine _trackedAttachedObject;
    private bool _fullScreen;
    public bool FullScreen
    {
        get { return _fullScreen; }
        set { _fullScreen = value; }
    }
    private int _pauseInFrame;

    public virtual void Init(GetRenderTexture getRt, BikeEngine trackedObject)
    {
    }
    protected bool _photoMode;
    protected bool _photoModePause;
    public virtual void Awake()
    {
        _tv = FindObjectOfType<TrackVisibility>();
        EnableRender(false);
        enabled = false;
    }


    public void EnableRender(bool state)
    {
        renderView.enabled = state;
        if (_tv != null)
        {
            // While rendering, TrackVisibility uses the replay camera's transform; null hands
            // control back.
            _tv.overrideCamera = state? renderView.transform: null;
        }
    }

    public virtual void Update()
    {
        renderView.targetTexture = _fullScreen ? null : _GetRT();

        if (Application.isEditor && Input.GetKeyDown(KeyCode.H))
        {
            StepOneFrame();
        }
    }

    public void StepOneFrame()
    {
        Time.timeScale = 1;
        // The next FixedUpdate sees 1, so it skips re-pausing and counts down to 0. The step after
        // that pauses again if the photo mode pause is still on.
        _pauseInFrame = 1;
    }

    public virtual void FixedUpdate()
    {
        if (PhotoModePause)
        {
            if (Time.timeScale > 0)
            {
                if (_pauseInFrame == 0)
                {
                    Time.timeScale = 0;
                }
            }
        }

        if (_pauseInFrame > 0)
        {
            _pauseInFrame--;
        }
    }

    public bool PhotoMode
    {
        get { return _photoMode; }
        set
        {
            if (_photoMode != value)
            {
                _photoMode = value;
                if (!value)
                {
                    PhotoModePause = false;
                }
            }
        }
    }
    public bool PhotoModePause
    {
        get { return _photoModePause; }
        set
        {
            if (value != _photoModePause)
            {
                _photoModePause = value;
                Time.timeScale = (value ? 0 : 1);
                if (value)
                {
                    // Disabling the brain stops Cinemachine driving the camera. With the editor
                    // option, the FPS camera can then move it, starting 5 units behind the tracked
                    // bike.
                    CinemachineBrain brain = renderView.gameObject.GetComponent<CinemachineBrain>();
                    if (brain != null)
                    {
                        brain.enabled = false;
                    }
                    if (Application.isEditor && useFPSCameraInEditorWhenPaused)
                    {
                        renderView.gameObject.AddComponent<FPSCamera>();
                        renderView.fieldOfView = 60;
                        Debug.Log("Position near " + _trackedObject.name);
                        renderView.transform.position = _trackedObject.transform.position;
                        renderView.transform.Translate(0, 0, -5, Space.Self);
                    }
                }
                else
                {
                    if (Application.isEditor && useFPSCameraInEditorWhenPaused)
                        Destroy(renderView.gameObject.GetComponent<FPSCamera>());
                    CinemachineBrain brain = renderView.gameObject.GetComponent<CinemachineBrain>();
                    if (brain != null)
                    {
                        brain.enabled = true;
                    }
                }
            }
        }
    }

    public Texture2D RenderSuperSize(int w, int h)
    {
        // Example: w 1920 and h 1080 render at 7680 by 4320, which is then blitted down to 1920 by
        // 1080 and read back as RGB24.
        RenderTexture blowUp = new RenderTexture(w * 4, h * 4, 24,RenderTextureFormat.ARGB32);
        RenderTexture rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32);
        blowUp.useMipMap = true;
        renderView.targetTexture = blowUp;
        renderView.Render();
        Graphics.Blit(blowUp, rt);
        Texture2D image = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        image.Apply();
        image.name = "RenderSuperSize";
        RenderTexture.active = null;
        // Restores the usual target and frees both temporary textures; the returned Texture2D
        // belongs to the caller.
        renderView.targetTexture = _GetRT();
        Destroy(rt);
        Destroy(blowUp);
        return image;
    }
    public virtual void Dispose()
    {
        EnableRender(false); 
        // Clearing photo mode also ends its pause, so timeScale is back to 1 before destruction.
        PhotoMode = false;
        Destroy(gameObject);
    }
}
