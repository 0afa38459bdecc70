/*
 * Shows a race replay by rendering the replay manager's camera into a render texture, which feeds
 * this object's RawImage and any extra 2D images. When enabled, a coroutine first waits for
 * players and the track in multiplayer, or starts the replay opponent in solo play. It then
 * instantiates the replay manager from a prefab and fades the images in from black. Update keeps
 * the texture's shape matched to the target rect. OnDisable destroys the spawned overlays,
 * disposes the manager and frees the texture. Photo mode is switched on and off through the
 * manager.
 */
using Cinemachine;
using DG.Tweening;
using Meltetor.StateMachines;
using Meltetor.VR;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplayReplay : MonoBehaviour, IPhotoMode
{
    /// <summary>
    /// These defaults are replaced in Awake by the settings' replay resolution; with useRealSize
    /// they then follow the target rect's pixel size.
    /// </summary>
    public int _renderWidth = 960;
    public int _renderHeight = 540;

    /// <summary>
    /// Prefab that Intro instantiates; the live copy is kept in _replayManager.
    /// </summary>
    public IReplayManager replayManager;

    public IReplayManager ReplayManager => _replayManager;
    private IReplayManager _replayManager;

    public InGamePhotoPreview photoModeTemplate;

    public bool useInEditorSettings;

    public AspectRatioFitter displayRatio;
    public bool useRealSize;

    private RenderTexture _rt;


    public bool fullScreenPhotoMode;
    public bool enable2D;
    public RawImage[] image2D;

    public GameObject canvas2DForMainDisplay;

    public Transform overlayInformation;
    public bool showOverlayInfoOnCanvas2D;
    public bool hideReplayOverlay2DInfoInEditor = true;
    public Transform playerList;

    /// <summary>
    /// Overlays spawned by Intro, destroyed all together in OnDisable.
    /// </summary>
    Queue<GameObject> _garbage = new Queue<GameObject>();

    private RawImage _target;
    private StateMachine _ui;
    private bool IsPhotoMode => false;

    /// <summary>
    /// Passed to the replay manager as a getter rather than a texture, so a texture recreated later
    /// by RefreshSize or ForceLargeSize can still be fetched through it.
    /// </summary>
    private RenderTexture GetRenderTexture()
    {
        return _rt;
    }

    private void Awake()
    {
        foreach (var image in image2D)
        {
            // Each image gets its own material copy, so the color fade in Intro affects only that
            // image and not the shared material asset.
            image.material = Instantiate(image.material);
        }
        if (canvas2DForMainDisplay != null)
        {
            canvas2DForMainDisplay.SetActive(false);
        }

        var size = Globals.Settings.GetReplayResolution();
        _renderWidth = size.x;
        _renderHeight = size.y;
    }

    void Start()
    {
        // Subscribes, then applies the current ratio at once so the fitter is correct before the
        // first change; OnDestroy removes the handler.
        JServices.Get<Meltetor.IRaceReplayManager>().OnRatioChanged += OnRatioChanged;
        OnRatioChanged(JServices.Get<Meltetor.IRaceReplayManager>().Ratio);
    }

    private void OnDestroy()
    {
        JServices.Get<Meltetor.IRaceReplayManager>().OnRatioChanged -= OnRatioChanged;
    }

    void OnEnable()
    {
        if (replayManager == null)
        {
            replayManager = JMonoSingleton<GameManager>.Instance.UI.replayManagerTemplate;
        }

        StartCoroutine(Intro());
    }

    private void OnRatioChanged(float ratio)
    {
        if (displayRatio)
        {
            displayRatio.aspectRatio = ratio;
        }
    }

    private void RefreshPhotoModeButtons()
    {
    }

    private IEnumerator Intro()
    {
        foreach (var x in image2D)
        {
            // Images start opaque black and are faded to white over half a second once the first
            // frame after setup has passed.
            x.material.color = new Color(0f, 0f, 0f, 1f);
        }

        _ui = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");

        BikeEngine bike = null;
        if (Globals.GameType == GameType.MultiPlayer)
        {
            var gameSM = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");
            // Multiplayer waits until at least one virtual player exists, then one more frame,
            // then until the track is loaded; the first virtual player's bike is followed.
            while (Globals.photon.VirtualPlayers.Count == 0)
            {
                yield return Globals.waitForEndOfFrame;
            }
            yield return Globals.waitForEndOfFrame;
            while (!JMonoSingleton<TrackManager>.Instance.IsTrackLoaded)
            {
                yield return Globals.waitForEndOfFrame;
            }
            bike = Globals.photon.VirtualPlayers[0].Bike;
        }
        else
        {
            // In solo play the replay is started here, and bike stays null if no opponent is
            // returned.
            var opponent = JServices.Get<Meltetor.IRaceReplayManager>().StartReplay();
            bike = opponent?.bike;
        }

        _replayManager = Instantiate(replayManager);
        _target = GetComponent<RawImage>();
        _target.color = new Color(1f, 1f, 1f, 0f);
        _target.color = Color.white;
        // RefreshSize runs before Init; with _target now set and _rt still null, it creates the
        // texture, so the getter already returns one when the manager starts.
        RefreshSize();
        _replayManager.Init(GetRenderTexture, bike);
        _replayManager.FullScreen = IsPhotoMode;
        RefreshWhenInView.mainView = _replayManager.renderView;
        _replayManager.renderView.name = "replayCam";

        // Only non-master multiplayer clients start the race opponents from here.
        if (Globals.GameType == GameType.MultiPlayer && !Globals.photon.IsMaster)
        {
            JMonoSingleton<OpponentManager>.Instance.StartRaceOpponents();
        }

        // The overlay is placed as a sibling of this object, under the same parent.
        _garbage.Enqueue(Instantiate(overlayInformation, this.transform.parent).gameObject);
        yield return Globals.waitForEndOfFrame;
        foreach (var x in image2D)
        {
            x.material.DOColor(Color.white, .5f);
        }

        CinemachinePlayerListContainer list = null;
        // Polls once per frame until a CinemachinePlayerListContainer exists, then parents the
        // player list under it.
        while (list == null)
        {
            list = FindObjectOfType<CinemachinePlayerListContainer>();
            yield return Globals.waitForEndOfFrame;
        }
        _garbage.Enqueue(Instantiate(playerList, list.transform).gameObject);

        // In VR the 2D canvas is shown on the main display. It also gets its own overlay copy,
        // except in the editor when hideReplayOverlay2DInfoInEditor is set.
        if (VRInput.isVR && canvas2DForMainDisplay != null)
        {
            canvas2DForMainDisplay.SetActive(true);

            if (!Application.isEditor || !hideReplayOverlay2DInfoInEditor)
            {
                if (showOverlayInfoOnCanvas2D)
                {
                    _garbage.Enqueue(Instantiate(overlayInformation, canvas2DForMainDisplay.transform).gameObject);
                }
            }
        }
    }

    private void OnDisable()
    {
        if (canvas2DForMainDisplay != null)
        {
            canvas2DForMainDisplay.SetActive(false);
        }
        while (_garbage.Count > 0)
        {
            Destroy(_garbage.Dequeue());
        }
        // Spawned overlays are already gone at this point; if the GameManager no longer exists,
        // the manager is not disposed and the texture is not destroyed.
        if (!JMonoSingleton<GameManager>.Exists)
        {
            return;
        }
        if (_replayManager != null)
        {
            _replayManager.Dispose();
        }
        Destroy(_rt);
    }

    void Update()
    {
        RefreshSize();
        RefreshPhotoModeButtons();
        if (canvas2DForMainDisplay != null && canvas2DForMainDisplay.activeInHierarchy)
        {
            // The VR 2D canvas is hidden while the ui state machine is in "photomode".
            canvas2DForMainDisplay.GetComponent<Canvas>().enabled = _ui.CurrentStateId != "photomode";
        }

        if (Application.isEditor)
        {
            // In the editor, the F key toggles the replay manager's full-screen flag.
            if (Input.GetKeyDown(KeyCode.F))
            {
                _replayManager.FullScreen = !_replayManager.FullScreen;
            }
        }
    }

    void OnGUI()
    {
        if (_replayManager != null && _replayManager.PhotoMode)
        {
            // In photo mode with fullScreenPhotoMode set, the replay texture is also drawn over
            // the whole screen.
            if (fullScreenPhotoMode && _rt != null)
            {
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _rt);
            }
        }
    }

    /// <summary>
    /// The new texture keeps the rect's aspect through CreateRT. RefreshSize compares the rect with
    /// _renderWidth and _renderHeight, not with the texture, so this size stays until the rect's
    /// ratio changes.
    /// </summary>
    public void ForceLargeSize(int width, int height)
    {
        Destroy(_rt);
        CreateRT(width, height);
    }

    public void RestoreNormalSize()
    {

        Destroy(_rt);
        CreateRT(_renderWidth, _renderHeight);
    }

    private void RefreshSize()
    {
        if (_target == null)
        {
            return;
        }
        // A ratio drift of more than 0.01 forces the texture to be rebuilt.
        if (Mathf.Abs(_currentRatio - TargetRatio) > 0.01f)
        {
            Destroy(_rt);
            _rt = null;
        }
        if (useRealSize)
        {
            // With useRealSize, the render size follows the rect size rounded to whole pixels.
            if ((_renderWidth != Mathf.RoundToInt(_target.rectTransform.rect.size.x)) || (_renderHeight != Mathf.RoundToInt(_target.rectTransform.rect.size.y)))
            {
                _renderWidth = Mathf.RoundToInt(_target.rectTransform.rect.size.x);
                _renderHeight = Mathf.RoundToInt(_target.rectTransform.rect.size.y);
                Destroy(_rt);
                _rt = null;
            }
        }
        if (_rt == null)
        {
            CreateRT(_renderWidth, _renderHeight);
        }
    }

    private float TargetRatio => _target.rectTransform.rect.size.x / _target.rectTransform.rect.size.y;

    private float _currentRatio;
    private void CreateRT(int width, int height)
    {
        _currentRatio = TargetRatio;
        // The long side is kept from the request and the other side follows the ratio: 960x540
        // with ratio 1.778 gives 960x540, and with ratio 0.5 it gives w = 270, h = 540.
        var w = Mathf.RoundToInt(_currentRatio >= 1 ? width : height * _currentRatio);
        var h = Mathf.RoundToInt(w / _currentRatio);

        // 24-bit depth, 4x MSAA and mipmaps are applied to every texture this creates.
        _rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32);
        _rt.name = "DisplayReplay";
        _rt.antiAliasing = 4;
        _rt.useMipMap = true;
        _target.texture = _rt;

        if (image2D.Length > 0)
        {
            foreach (var img in image2D)
            {
                img.texture = _rt;
                // Each 2D image is expected to carry an AspectRatioFitter; it gets the texture's
                // width/height ratio.
                img.gameObject.GetComponent<AspectRatioFitter>().aspectRatio = 1f * _rt.width / _rt.height;
            }
        }
    }

    public bool IsPhotoModeActive => _replayManager != null && _replayManager.PhotoMode;

    /// <summary>
    /// Entering photo mode also pauses the replay; leaving photo mode only clears PhotoMode.
    /// </summary>
    public void TogglePause()
    {
        if (!IsPhotoModeActive)
        {
            _replayManager.PhotoMode = true;
            _replayManager.PhotoModePause = true;
        }
        else
        {
            _replayManager.PhotoMode = false;
        }
    }

    public void StepOneFrame()
    {
        _replayManager.StepOneFrame();
    }

    /// <summary>
    /// Ensures photo mode is on, then spawns a new photo mode UI instance on each call.
    /// </summary>
    public void StartPhotoMode()
    {
        if (!IsPhotoModeActive)
        {
            TogglePause();
        }

        Instantiate(photoModeTemplate);
    }


}
