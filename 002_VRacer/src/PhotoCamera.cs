/*
 * Renders an in-world photo camera's view and turns it into saved photos. A child Camera is kept
 * disabled and rendered by hand from Update every third frame: into a preview RenderTexture shown
 * on a RawImage in Aim mode, or once per refresh request in Review mode. Awake deactivates every
 * active Cinemachine virtual camera, and OnDestroy reactivates them unless this is a menu camera.
 * Final photos come from a coroutine that renders at the output resolution, composites the frame
 * through a Canvas, and passes a Texture2D to a callback that saves it to the screenshot library
 * or the photo roll. Each render is wrapped in paired HideCameraAndHands(true)/(false) calls.
 */
using System;
using Meltetor.VR;
using Cinemachine;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VRacer.UI.View;
using Object = UnityEngine.Object;

public class PhotoCamera : JMonoBehaviour
{
    public event Action OnWillRender;
    public event Action OnWillRenderForReview;
    public PhotoCameraController controller;
    public Transform tablet;
    public bool menuCamera;
    
    [Header("Render Settings")]
    public int renderWidthHiRes = 800;
    public int renderWidthLowRes = 500;

    /// <summary>
    /// Always the hi-res width; the preview's longer side is rendered at this many pixels.
    /// </summary>
    public int renderPixelWidth => renderWidthHiRes;

    /// <summary>
    /// The x component of the player's photo resolution setting, used only for final photo renders.
    /// </summary>
    public int RenderOutputWidth => Globals.Settings.GetPhotoResolution().x;
    
    public float nearClipOffset = .05f;
    public float farClip = 100f;
    
    [Range(5, 140)]
    public float fov = 60f;
    public Vector2 fovLimits = new Vector2(5f, 140f);
    
    public LayerMask cullingMask;
    public LayerMask menuCullingMask;

    public RawImage previewFrame;
    private RectTransform _previewFrame;
    public Shader blitDepthShader;
    public Shader pickDepthShader;
    
    private Camera _renderView;
    [Header("Debug")]
    public RenderTexture _render;
    public RenderTexture _renderDepth;
    public float debugDofDistance;
    private RenderTexture _renderPickDepth;
    private Texture2D _pickDepthTex;
    /// <summary>
    /// Starts true so the first Review pass renders.
    /// </summary>
    private bool _reviewNeedsRefresh = true;
    /// <summary>
    /// Starting at 3 makes the first Update after enabling render at once.
    /// </summary>
    private int _frameCounter = 3;
    
    private Material _pickDepthMaterial;
    private Vector3 _position;
    private Quaternion _rotation;
    private CinemachineVirtualCamera[] _vCams;
    
    public GameObject dofDebugger;
    public GameObject teleport;
    
    public RectTransform PreviewFrame => _previewFrame;
    /// <summary>
    /// The assigned value is ignored: any assignment, even false, requests a re-render.
    /// </summary>
    public bool ReviewNeedsRefresh { set => _reviewNeedsRefresh = true; }

    public void SetFilterIndex(int index)
    {
        _reviewNeedsRefresh = true;
    }

    private void Awake()
    {
        // The array is kept so OnDestroy reactivates exactly the cameras switched off here.
        _vCams = FindObjectsOfType<CinemachineVirtualCamera>();

        foreach (var vcam in _vCams)
        {
            vcam.gameObject.SetActive(false);
        }

        _previewFrame = previewFrame.GetComponent<RectTransform>();
        _renderView = GetComponentInChildren<Camera>();
        // Disabled so the camera draws only when Render() is called on it explicitly.
        _renderView.enabled = false;

        if (dofDebugger)
        {
            dofDebugger.SetActive(Application.isEditor);
        }
    }

    private void OnDisable()
    {
        // A zero position counts as "no pose captured"; Start records the pose only for menu
        // cameras.
        if (menuCamera && _position != Vector3.zero)
        {
            tablet.position = _position;
            tablet.rotation = _rotation;
        }

        Destroy(_render);
        Destroy(_renderDepth);
        Destroy(_pickDepthTex);
        Destroy(_pickDepthMaterial);
        Destroy(_renderPickDepth);

        // Resetting to 3 makes the next enable render on its first frame.
        _frameCounter = 3;
    }

    private void OnDestroy()
    {
        Destroy(_renderView.gameObject);
        Destroy(teleport);

        if (menuCamera)
        {
            return;
        }

        foreach (var vcam in _vCams)
        {
            vcam.gameObject.SetActive(true);
        }

        _vCams = null;
    }

    /// <summary>
    /// Renders on every third frame: the counter runs 3→0 and renders, then is incremented to 1,
    /// reaches 2 and 3 on the next two frames, and renders again on the fourth.
    /// </summary>
    private void UpdateCamera()
    {
        if (_frameCounter == 3)
        {
            _frameCounter = 0;

            switch(controller.CurrentMode)
            {
                case PhotoCameraController.Mode.Aim:
                    Render();
                    break;
                case PhotoCameraController.Mode.Review:
                    RenderForReview();
                    break;
            }
        }

        _frameCounter++;
    }

    private void Start()
    {
        if (menuCamera)
        {
            Destroy(teleport);

            _position = tablet.position;
            _rotation = tablet.rotation;
        }
    }

    private void Update()
    {
        UpdateCamera();
    }

    private void Render()
    {
        OnWillRender?.Invoke();
        
        var previewSize = _previewFrame.rect;
        _renderView.transform.SetParent(_previewFrame);
        _renderView.transform.localRotation = Quaternion.identity;
        
        // Matching the camera's aspect to the preview rect keeps the image from stretching on the
        // frame.
        _renderView.aspect = previewSize.width / previewSize.height;
        _renderView.fieldOfView = fov;

        // camera is disabled. just borrow its calcs
        var z = previewSize.height / 2f / Mathf.Tan(fov * Mathf.Deg2Rad / 2f);
        // Places the camera z units behind the frame along its local axis, so the preview rect
        // exactly fills the vertical FOV. For a 300-unit-tall rect at fov 60, tan(30°)≈0.577 and
        // z≈259.8.
        _renderView.transform.localPosition = -z * Vector3.forward;
        // z is in the frame's local units, so multiplying by lossyScale.z turns it into world
        // distance; anything between the camera and the frame, the tablet included, falls inside
        // the near plane.
        _renderView.nearClipPlane = z * _previewFrame.lossyScale.z + nearClipOffset;
        _renderView.farClipPlane = _renderView.nearClipPlane + farClip;
        
        _renderView.cullingMask = menuCamera ? menuCullingMask : cullingMask;
        if (Globals.UICamera.gameObject.activeInHierarchy)
        {
            _renderView.clearFlags = CameraClearFlags.SolidColor;
        }

        // The texture is rebuilt only when the aspect drifts by more than 0.01, so small rect
        // jitter does not reallocate it every render.
        if (_render == null || Mathf.Abs((float)_render.width / _render.height - previewSize.width / previewSize.height) > .01f)
        {
            if (_render != null)
            {
                Destroy(_render);
            }
            
            // The longer side gets renderPixelWidth. At 800 px, a 400×300 rect gives 800×600, and
            // a 300×400 rect gives 600×800.
            var w = previewSize.width >= previewSize.height
                ? renderPixelWidth
                : Mathf.RoundToInt(renderPixelWidth * previewSize.width / previewSize.height);
            var h = previewSize.width >= previewSize.height
                ? Mathf.RoundToInt(renderPixelWidth * previewSize.height / previewSize.width)
                : renderPixelWidth;
            _render = new RenderTexture(w,h, 24, RenderTextureFormat.ARGB32)
            {
                name = "PhotoCamera_Render",
            };
            _renderView.targetTexture = _render;
            
            previewFrame.texture = _render;
        }

        HideCameraAndHands(true);
        _renderView.Render();
        HideCameraAndHands(false);

        if (_renderDepth)
        {
            Destroy(_renderDepth);
        }
    }

    /// <summary>
    /// Unparenting keeps the camera's world pose, so Review re-renders from where the last aim
    /// render left it.
    /// </summary>
    private void RenderForReview()
    {
        if (!_reviewNeedsRefresh)
        {
            return;
        }

        OnWillRenderForReview?.Invoke();

        _renderView.transform.SetParent(null);
        
        // Hides the hands and also moves the tablet 10 units behind the camera so it cannot block
        // the shot.
        HideCameraAndHands(true, true);
        _renderView.Render();
        HideCameraAndHands(false, true);
        
        _reviewNeedsRefresh = false;
    }

    public void RenderToMediaLibrary(Canvas canvas, Action callback)
    {
        // The texture is destroyed straight after the save call, and the photos-shared counter is
        // saved to the profile before the caller's callback runs.
        StartCoroutine(Render(canvas, tex =>
        {
            JMonoSingleton<ServerManager>.Instance.SaveToScreenshotLibrary(tex);
            Destroy(tex);
            Globals.Profile.lastSessionAchievements.photosShared++;
            Globals.Profile.Save();
            callback();
        }));
    }

    public void RenderToRoll(Canvas canvas, Action callback)
    {
        StartCoroutine(Render(canvas, tex =>
        {
            JServices.Get<Meltetor.IPhotoPanelManager>().Save(tex);
            Destroy(tex);
            callback();
        }));
    }

    public void ShareFromRoll(Canvas canvas, Texture2D tex)
    {
        var render = RenderCanvas(canvas, tex);
        JMonoSingleton<ServerManager>.Instance.SaveToScreenshotLibrary(render);
        Destroy(render);
        Globals.Profile.lastSessionAchievements.photosShared++;
        Globals.Profile.Save();
    }

    /// <summary>
    /// Disables the canvas so the scene render does not include it. Landscape previews scale the
    /// output width by height/width: 1920 on a 400×300 rect gives 1440. Portrait previews use the
    /// output width as is.
    /// </summary>
    private System.Collections.IEnumerator Render(Canvas canvas, Action<Texture2D> callback)
    {
        canvas.enabled = false;

        var previewSize = _previewFrame.rect;
        var w = previewSize.width >= previewSize.height
            ? Mathf.RoundToInt(RenderOutputWidth * previewSize.height / previewSize.width)
            : RenderOutputWidth;
        
        HideCameraAndHands(true, true);

        var rt = TextureTools.RenderToTexture(_renderView, w,
            false);

        HideCameraAndHands(false, true);

        // The composite starts only after a frame ends, and the callback gets the texture one
        // frame later.
        yield return new WaitForEndOfFrame();

        var tex = RenderCanvas(canvas, rt);
        Destroy(rt);
        
        yield return new WaitForEndOfFrame();

        callback(tex);
    }
    
    /// <summary>
    /// Sizes the canvas to the photo's pixel dimensions and puts the photo into every RawImage that
    /// has no texture. RawImages that already hold a texture keep it.
    /// </summary>
    private Texture2D RenderCanvas(Canvas c, Texture photo)
    {
        c.enabled = true;
        c.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, photo.width);
        c.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, photo.height);
        foreach (var raw in c.GetComponentsInChildren<RawImage>())
        {
            if (raw.texture == null)
            {
                raw.texture = photo;
            }
        }

        var render = TextureTools.RenderCanvas(c);
        c.enabled = false;

        return render;
    }

    private System.Collections.IEnumerator Wait(Action callback)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        callback();
    }

    /// <summary>
    /// Creates its material and 2×2 targets on first use. It blits _renderDepth through the pick
    /// shader with _X/_Y set, reads pixel (0,0), and scales the decoded 0..1 value by the far clip
    /// plane.
    /// </summary>
    public float PickDepth(Vector2 pick)
    {
        if (_pickDepthMaterial == null)
        {
            _pickDepthMaterial = new Material(pickDepthShader);
        }
        
        _pickDepthMaterial.SetFloat("_X", pick.x);
        _pickDepthMaterial.SetFloat("_Y", pick.y);

        if (_renderPickDepth == null)
        {
            _renderPickDepth = new RenderTexture(2, 2, 0);
            _pickDepthTex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        }
        
        Graphics.Blit(_renderDepth, _renderPickDepth, _pickDepthMaterial);
        
        // ReadPixels reads from the active RenderTexture, so the pick target must be made active
        // first.
        RenderTexture.active = _renderPickDepth;
        _pickDepthTex.ReadPixels(new Rect(0,0, 1 ,1), 0, 0);
        _pickDepthTex.Apply();

        debugDofDistance = _renderView.farClipPlane * DecodeRGBAColor(_pickDepthTex.GetPixel(0, 0));
        
        return debugDofDistance;
    }

    /// <summary>
    /// Treats the channels as base-255 digits, r + g/255 + b/255² + a/255³. r=0.5 with the other
    /// channels 0 gives 0.5, which is half the far clip distance.
    /// </summary>
    private float DecodeRGBAColor(Color c)
    {
        return (float)(c.r + c.g / 255.0 + c.b / (255.0 * 255.0) + c.a / (255.0 * 255.0 * 255.0));
    }

    /// <summary>
    /// Holds the tablet position between a hide call and its matching restore.
    /// </summary>
    private Vector3 _tabletPosition;
    
    /// <summary>
    /// Calls must come in true-then-false pairs when moveTabletAway is set, because the false call
    /// restores the position saved by the true call.
    /// </summary>
    private void HideCameraAndHands(bool state, bool moveTabletAway = false)
    {
        VRHandedInputSelector.Instance.HideHandGeometryTemporary(state);

        if (!moveTabletAway)
        {
            return;
        }

        if (state)
        {
            _tabletPosition = tablet.position;
            tablet.position = _renderView.transform.TransformPoint(new Vector3(0, 0, -10));
        }
        else
        {
            tablet.position = _tabletPosition;
        }
    }

    public void Dispose()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Editor-only debug overlay that draws the depth texture in a 256-pixel square in the top-left
    /// corner.
    /// </summary>
    private void OnGUI()
    {
        if (_renderDepth && Application.isEditor)
        {
            GUI.DrawTexture(new Rect(0, 0, 256, 256), _renderDepth);
        }
    }
}
