/*
 * Runs the Cinemachine replay camera system. Init gathers the track-placed and child virtual
 * cameras, attaches the tracked bike and turns on rendering. Each Update keeps a visible bike
 * tracked and updates _nearest, the track segment nearest the bike rig. FixedUpdate passes
 * _nearest to the director views and picks the live camera through ActualCamera. Start subscribes
 * MoveRig to the replay and opponent managers' post-move events so the rigs are copied onto the
 * bikes; Dispose removes those handlers, restores the track cameras and hides the track view
 * roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cinemachine;
using Meltetor;
using Meltetor.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class CineMachineReplayManagerBase : IReplayManager
{
    /// <summary>
    /// The root rigs copy a bike's own transform and the other rigs copy its model transform; the
    /// attached pair follows a separately chosen bike.
    /// </summary>
    public Transform bikeRootRig;
    public Transform bikeRig;
    public Transform bikeAttachedRootRig;
    public Transform bikeAttachedRig;
    public Transform bikeDofFocus;
    public bool enableAudioDuringReplay = false;
    /// <summary>
    /// Seconds the auto director waits between switches; it is copied into the auto view on every
    /// Update, so edits in the inspector take effect at once.
    /// </summary>
    public float autoSwitchTime = 3;

    private Track _track;
    /// <summary>
    /// Index of the track segment nearest bikeRootRig; it is passed back into the next
    /// NearestTrackSegment call and read by every director view refresh.
    /// </summary>
    protected int _nearest;

    private IRaceReplayManager _replayManager;

    public CinemachineVirtualCamera[] virtualViews;
    public List<CineMachineSceneView> startLineViews;
    /// <summary>
    /// The camera currently on air; assign it through ActualCamera so the priorities stay
    /// consistent.
    /// </summary>
    [SerializeField] protected CinemachineVirtualCamera _actualCamera;

    public List<CineMachineSceneView> raceTrackViews;
    protected List<IDirectorView> virtualDirectorViews = new List<IDirectorView>();
    /// <summary>
    /// Every camera that competes for priority: child views, enabled race and start line views, and
    /// the intro camera in multiplayer.
    /// </summary>
    protected List<CinemachineVirtualCamera> _allViews = new List<CinemachineVirtualCamera>();
    public List<CinemachineVirtualCamera> disableDof = new List<CinemachineVirtualCamera>();
    protected AutoDirectorView _autoDirectorView;
    protected TrackDirectorView _trackDirectorView;
    protected AnimationDirectorView _introDirectorView;
    protected AnimationDirectorView _overviewDirectorView;

    public GameObject introAnimation;

    [Header("DOF Debug Info")] public float dofFocalLength;
    public float dofDistance;
    public float dofAperture;

    private Vector3 _defaultPosition;
    private Quaternion _defaultRotation;
    protected IDirectorView _currentDirectorView;

    public event Action<Transform> OnMovedRig;

    public CinemachineVirtualCamera ActualCamera
    {
        get { return _actualCamera; }
        set
        {
            // Null or unchanged values are ignored; otherwise every listed camera drops to
            // priority -1 and the new one gets 10, so the Cinemachine brain switches to it.
            if (_actualCamera != value && value != null)
            {
                _actualCamera = value;
                foreach (var v in _allViews)
                    v.Priority = -1;

                _actualCamera.Priority = 10;
            }
        }
    }

    public Transform CurrentView
    {
        get { return _actualCamera.transform; }
    }

    /// <summary>
    /// Layer indices; the three zero fields are replaced with name lookups in Awake, and
    /// NameToLayer gives -1 for a layer that is not defined.
    /// </summary>
    public static int POST_FX = 31;
    public static int NO_POST_FX = 30;

    public static int OTHER_LAYER = 0;
    public static int INTRO_LAYER = 0;
    public static int OVERVIEW_LAYER = 0;

    public override void Awake()
    {
        base.Awake();
        OTHER_LAYER = LayerMask.NameToLayer("CM_Other");
        INTRO_LAYER = LayerMask.NameToLayer("CM_Intro");
        OVERVIEW_LAYER = LayerMask.NameToLayer("CM_Overview");
    }

    public virtual void Start()
    {
        _replayManager = JServices.Get<IRaceReplayManager>();
        // The same handler is added to both events, so rigs move whether the replay or the
        // opponents are advanced.
        _replayManager.OnPostMove += MoveRig;
        JMonoSingleton<OpponentManager>.Instance.OnPostMove += MoveRig;
    }

    [ContextMenu("Force Init")]
    public void EditorInit()
    {
        PrepareReplayViews();
        Init(null, FindObjectOfType<BikeEngine>());
    }
    
    public override void Init(GetRenderTexture getRt, BikeEngine trackedObject)
    {
        // The main camera's AudioListener is turned off when enableAudioDuringReplay is set, and
        // Dispose turns it back on.
        if(enableAudioDuringReplay)
            Globals.Camera.gameObject.GetComponent<AudioListener>().enabled = false;
        PrepareReplayViews();
        PrepareTarget(trackedObject);
        _GetRT = getRt;
        EnableRender(true);
        enabled = true;
        Update();

        _defaultPosition = CurrentView.position;
        _defaultRotation = CurrentView.rotation;
        ResetPosition();
    }

    public override void Update()
    {
        base.Update();
        if (_autoDirectorView != null)
        {
            _autoDirectorView.switchTime = autoSwitchTime;
        }
        
        // When the tracked bike is missing or hidden, the first visible opponent in
        // ReplayOrRaceOpponents takes over; if none is visible, the current target stays.
        if (_trackedObject == null || !_trackedObject.Visible)
        {
            foreach (var opponent in JMonoSingleton<OpponentManager>.Instance.ReplayOrRaceOpponents)
            {
                if (opponent.bike.Visible)
                {
                    PrepareTarget(opponent.bike);
                    break;
                }
            }
        }

        if (_trackedAttachedObject == null || !_trackedAttachedObject.Visible)
        {
            foreach (var opponent in JMonoSingleton<OpponentManager>.Instance.ReplayOrRaceOpponents)
            {
                if (opponent.bike.Visible)
                {
                    PrepareAttachedTarget(opponent.bike);
                    break;
                }
            }
        }

        // The track is looked up on the first Update that finds it null and cached after that.
        if (_track == null)
        {
            _track = Track.currentTrack;
        }

        // _nearest keeps its last value while bikeRootRig is unassigned.
        if (bikeRootRig != null)
            _nearest = _track.NearestTrackSegment(bikeRootRig.position, _nearest);
    }

    protected virtual void SetDirectorView(IDirectorView view)
    {
    }

    protected virtual void ToggleAutomaticView()
    {
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (_introDirectorView != null)
        {
            _introDirectorView.Refresh(_nearest);
        }

        if (_overviewDirectorView != null)
        {
            _overviewDirectorView.Refresh(_nearest);
        }

        if (_trackDirectorView != null && _currentDirectorView == _trackDirectorView)
        {
            CinemachineVirtualCamera prevTrackCamera = _trackDirectorView.Current;
            if (_trackDirectorView.Refresh(_nearest) != prevTrackCamera)
            {
                if (_autoDirectorView.isActive && _autoDirectorView.CanSwitch)
                {
                    ToggleAutomaticView();
                    ActualCamera = _currentDirectorView.Current;
                }
                else
                {
                    ActualCamera = _trackDirectorView.Current;
                }
            }
            else
            {
                ActualCamera = _trackDirectorView.Current;
            }
        }
        else
        {
            if (_autoDirectorView.isActive && _autoDirectorView.CanSwitch)
            {
                ToggleAutomaticView();
                ActualCamera = _currentDirectorView.Current;
            }
        }
    }

    
    protected virtual void LateUpdate()
    {
        // The target texture is fetched from the delegate every frame, so a replaced texture is
        // picked up.
        if (_GetRT != null)
            renderView.targetTexture = _GetRT();
    }
    
    private void OnDisable()
    {
        enabled = false;
        // Destroys whatever texture the delegate returns at that moment.
        if (_GetRT != null)
            Destroy(_GetRT());
    }

    public override void Dispose()
    {
        // Handlers are removed before the target is cleared and the track cameras are restored;
        // base.Dispose runs last.
        IRaceReplayManager replayManager = JServices.Get<IRaceReplayManager>();
        replayManager.OnPostMove -= MoveRig;
        JMonoSingleton<OpponentManager>.Instance.OnPostMove -= MoveRig;

        PrepareTarget(null);
        Globals.Camera.gameObject.GetComponent<AudioListener>().enabled = true;
        if (_trackDirectorView != null)
        {
            _trackDirectorView.Dispose();
        }

        if (_introDirectorView != null)
        {
            _introDirectorView.Dispose();
        }

        if (Globals.Track.TrackViewsRoot != null)
        {
            Globals.Track.TrackViewsRoot.gameObject.SetActive(false);
        }

        if (Globals.Track.OverviewRoot != null)
        {
            Globals.Track.OverviewRoot.gameObject.SetActive(false);
        }

        base.Dispose();
    }

    private void ResetPosition()
    {
        renderView.transform.position = _defaultPosition;
        renderView.transform.rotation = _defaultRotation;
    }

    /// <summary>
    /// Indices into ReplayOpponents; an out-of-range value such as -1 leaves that slot null. Unlike
    /// PrepareTarget, this does not raise OnTargetChanged.
    /// </summary>
    public void PrepareTargets(int attached, int target)
    {
        _trackedAttachedObject = GetTarget(attached);
        _trackedObject = GetTarget(target);

        MoveRig();
    }

    private BikeEngine GetTarget(int index)
    {
        if (index < 0 || index >= _replayManager.ReplayOpponents.Count)
            return null;
        return _replayManager.ReplayOpponents[index].bike;
    }

    public void PrepareTarget(BikeEngine bike)
    {
        // OnTargetChanged fires only for a non-null bike, but the rigs are moved in both cases.
        _trackedObject = bike;
        if (bike != null)
        {
            OnTargetChanged?.Invoke(bike);
        }

        MoveRig();
    }

    public void PrepareAttachedTarget(BikeEngine bike)
    {
        _trackedAttachedObject = bike;
        MoveRig();
    }

    private BikeRigCircle _circle;
    public event Action<BikeEngine> OnTargetChanged;

    /// <summary>
    /// Each rig pair is copied only when its bike, both rig transforms and the bike's model exist;
    /// OnMovedRig fires with bikeRig if either pair moved. The BikeRigCircle on bikeRootRig is
    /// looked up until found and refreshed after each move.
    /// </summary>
    private void MoveRig()
    {
        bool move = false;
        if (_trackedObject != null && bikeRootRig != null && bikeRig != null && _trackedObject.model != null)
        {
            bikeRootRig.position = _trackedObject.transform.position;
            bikeRootRig.rotation = _trackedObject.transform.rotation;

            bikeRig.position = _trackedObject.model.position;
            bikeRig.rotation = _trackedObject.model.rotation;

            if(_circle == null)
                _circle = bikeRootRig.GetComponent<BikeRigCircle>();
            if (_circle != null)
                _circle.Refresh();

            move = true;
        }

        if (_trackedAttachedObject != null && bikeAttachedRootRig != null && bikeAttachedRig != null &&
            _trackedAttachedObject.model != null)
        {
            bikeAttachedRootRig.position = _trackedAttachedObject.transform.position;
            bikeAttachedRootRig.rotation = _trackedAttachedObject.transform.rotation;
            bikeAttachedRig.position = _trackedAttachedObject.model.position;
            bikeAttachedRig.rotation = _trackedAttachedObject.model.rotation;
            move = true;
        }
        if(move)
            OnMovedRig?.Invoke(bikeRig);
    }

    private void PrepareReplayViews()
    {
        // When no cameras are assigned in the inspector, all virtual cameras among the children
        // are used.
        if (virtualViews.Length == 0)
            virtualViews = transform.GetComponentsInChildren<CinemachineVirtualCamera>();

        raceTrackViews.Clear();
        startLineViews.Clear();
        if (Globals.Track.TrackViewsRoot != null)
        {
            Globals.Track.TrackViewsRoot.gameObject.SetActive(true);

            foreach (var sceneView in Globals.Track.TrackViewsRoot.gameObject
                         .GetComponentsInChildren<CineMachineSceneView>(true))
            {
                bool enable;
                // A scene view stays active only when its mode fits the track direction: Both
                // always, Forward when not reversed, Reverse when reversed; any other mode
                // disables it.
                switch (sceneView.mode)
                {
                    case CineMachineSceneView.Mode.Both:
                        enable = true;
                        break;
                    case CineMachineSceneView.Mode.Forward:
                        enable = !Globals.Track.reverse;
                        break;
                    case CineMachineSceneView.Mode.Reverse:
                        enable = Globals.Track.reverse;
                        break;
                    default:
                        enable = false;
                        break;
                }

                sceneView.gameObject.SetActive(enable);
                if (enable)
                {
                    // Enabled views of any other type stay active but join neither list.
                    switch (sceneView.type)
                    {
                        case CineMachineSceneView.Type.StartLine:
                            startLineViews.Add(sceneView);
                            break;
                        case CineMachineSceneView.Type.Race:
                            raceTrackViews.Add(sceneView);
                            break;
                    }
                }
            }

            // A track director view is created only when the track has a views root; otherwise
            // _trackDirectorView is left as it was.
            _trackDirectorView = new TrackDirectorView(raceTrackViews, bikeRootRig);
        }

        _autoDirectorView = new AutoDirectorView();
        for (int i = 0; i < virtualViews.Length; ++i)
            _allViews.Add(virtualViews[i]);

        for (int i = 0; i < raceTrackViews.Count; ++i)
            _allViews.Add(raceTrackViews[i].VirtualCamera);

        for (int i = 0; i < startLineViews.Count; ++i)
            _allViews.Add(startLineViews[i].VirtualCamera);

        // Only multiplayer creates the intro animation at the start position and adds its camera
        // to the prioritized set.
        if (Globals.GameType == GameType.MultiPlayer)
        {
            var intro = Instantiate(introAnimation, Globals.Track.startPosition);
            _introDirectorView = new AnimationDirectorView(intro, INTRO_LAYER);
            _allViews.Add(_introDirectorView.Current);
        }

        // init actual camera
        ActualCamera = (startLineViews.Count > 0 ? startLineViews[0].VirtualCamera : virtualViews[0]);
    }

    /// <summary>
    /// Walks up the parent chain from child and returns true when child is parent itself or any of
    /// its ancestors is.
    /// </summary>
    private bool IsInHierarchy(Transform child, Transform parent)
    {
        if (child == parent)
            return true;

        var t = child;

        while (t.parent != null)
        {
            if (t.parent == parent)
                return true;
            t = t.parent;
        }

        return false;
    }

    [ContextMenu("Capture")]
    public void Capture()
    {
        Texture2D t = FindObjectOfType<DisplayReplay>().ReplayManager.RenderSuperSize(1920,1080);
        byte[] b = t.EncodeToPNG();
        Destroy(t);
        string s = Application.dataPath + "/../screenshot_$.png";
        int i = 0;
        while (File.Exists(s.Replace("$",i.ToString())))
            i++;
        File.WriteAllBytes(s.Replace("$",i.ToString()), b);
    }
}
