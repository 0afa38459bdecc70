/*
 * Drives a free replay camera whose placement is a ViewInfo in track coordinates: distance along
 * the track, position across it and height, optionally relative to an attached bike. Awake builds
 * three helpers: body, which the camera follows; bodyDirection under it, for orientation; and
 * lookAt, which the camera aims at. FixedUpdate turns stick input into ViewInfo edits. Refresh
 * converts the ViewInfo back into world positions, framing, field of view and replay speed, and
 * also runs after each replay move. Keyframes reach it through Interpolate.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Serialization;

namespace Meltetor {
  [RequireComponent(typeof(SticksController))]
  public class BikeRigFreeCam : JMonoBehaviour, IKeyFramed {
    private bool _sendInput = true;
    public NoiseSettings[] noiseProfiles;

    public CineMachineReplayManagerBase machineReplayManager;

    public CinemachineVirtualCamera cam;
    private IRaceReplayManager _replayManager;
    private IFilmController     _filmController;

    private CinemachineFollowZoom           _zoomCam;
    private CinemachineComposer             _composer;
    private CinemachineBasicMultiChannelPerlin _noiseCam;
    private Transform body;
    private Transform bodyDirection;
    private Transform lookAt;

    private SticksController _controller;

    [SerializeField]
    private int _attachedIndex = -1;

    [SerializeField]
    private int _targetIndex = -1;

    [Header("View Controls Settings")]
    [SerializeField] private float _forwardSpeed    = 10;
    [SerializeField] private float _sideSpeed       = 1;
    [SerializeField] private float _framingSpeed    = 1;
    [SerializeField] private float _rotationSpeed   = 90;
    [SerializeField] private float _fovSpeed        = 20;
    [SerializeField] private float _upSpeed        = 3;

    //Cache values

    private int _hint;
    /// <summary>
    /// _hint and _hint2 carry the last found track segment into the next nearest-segment search;
    /// _hint serves the attached bike and _hint2 the stick movement.
    /// </summary>
    private int _hint2;
    private TrackInfo trackInfo;

    public Transform attached;
    public Transform target;

    [SerializeField] private ViewInfo _viewInfo;
    [SerializeField] private ViewInfo _defaultViewInfo;

    [SerializeField] private NoiseSettings _currentNoise;

    private void Awake()
    {
      _filmController = JServices.Get<IFilmController>();
      trackInfo = Track.currentTrack.TrackInfo;
      _filmController.RegisterKeyFramed(this);
      _controller = GetComponent<SticksController>();
      body = new GameObject("_FreeCamBody").transform;
      bodyDirection = new GameObject("_FreeCamBodyDirection").transform;
      bodyDirection.parent = body;
      bodyDirection.localPosition = Vector3.zero;
      lookAt = new GameObject("_FreeCamLookAt").transform;
      _zoomCam = cam.GetComponent<CinemachineFollowZoom>();
      _composer = cam.GetCinemachineComponent<CinemachineComposer>();
      _noiseCam = cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
      cam.Follow = body;
      cam.LookAt = lookAt;
      _replayManager = JServices.Get<IRaceReplayManager>();
      _replayManager.OnPostMove += Refresh;
    }

    private void FixedUpdate()
    {
      _noiseCam.m_NoiseProfile = Timer.animationSpeed > 0 ? _currentNoise : null;
      if(!_sendInput)
        return;
      var changed = false;
      if(_controller.LeftStick != Vector2.zero)
      {
        // Moving along the camera's own right and forward axes makes the stick steer relative to
        // the current view. Normalizing keeps diagonal moves as fast as straight ones.
        bodyDirection.rotation = cam.transform.rotation;
        var translate = (_controller.LeftStick.x*bodyDirection.right + _controller.LeftStick.y*bodyDirection.forward);
        translate = _forwardSpeed * Time.deltaTime * translate.normalized;
        
        //project translation on track
         var pos = body.position - _viewInfo.py*body.up;
         // The height offset is removed so the step is measured at track level. Only the change in
         // track progress, z2 minus z1, is added to pz, and the across value of the new point
         // becomes px.
         var npos = pos + translate;
        _hint2 = trackInfo.NearestTrackSegment(pos, -_hint2);
        var z1 = trackInfo.ProgressFromStartLineInMeters(pos, _hint2, out var _);
        _hint2 = trackInfo.NearestTrackSegment(npos, _hint2);
        var z2 = trackInfo.ProgressFromStartLineInMeters(npos, _hint2, out var p);
        SetPositionZ(_viewInfo.pz + z2-z1);

        _viewInfo.px = p;
        changed = true;
      } else
        _hint2 = -1;
      if(_controller.RightStick != Vector2.zero)
      { 
        // With a target bike the right stick moves the target's place on screen, clamped to 0..1;
        // without one it turns the view.
        if(_viewInfo.target >= 0)
        {
          _viewInfo.hFraming -= _controller.RightStick.x * _framingSpeed*Time.deltaTime;
          _viewInfo.vFraming += _controller.RightStick.y * _framingSpeed * Time.deltaTime;
          _viewInfo.hFraming = Mathf.Clamp01(_viewInfo.hFraming);
          _viewInfo.vFraming = Mathf.Clamp01(_viewInfo.vFraming);
        } else
        {
          // Turn speed scales with field of view: at _rotationSpeed 90, fov 45 turns 90 degrees
          // per second and fov 22.5 only 45, so motion on screen feels similar when zoomed.
          _viewInfo.ey += _controller.RightStick.x * _rotationSpeed * (_viewInfo.fov/45f) * Time.deltaTime;
          // Interpolate stores angles as 0..360, so pitch is first wrapped to -180..180. Otherwise
          // a pitch of 350, which is -10 degrees, would be clamped to 70.
          while(_viewInfo.ex > 180)
            _viewInfo.ex -= 360;
          while(_viewInfo.ex < -180)
            _viewInfo.ex += 360;
          _viewInfo.ex = Mathf.Clamp(_viewInfo.ex - _controller.RightStick.y * _rotationSpeed * (_viewInfo.fov/45f) * Time.deltaTime,-70,70);
        }

        changed = true;
      }

      if(_controller.TriggerStick != 0)
      {
        // Holding A makes the triggers zoom between 2 and 90 degrees; otherwise they set camera
        // height between 0.1 and 3 m.
        if(_controller.A)
          _viewInfo.fov = Mathf.Clamp(_viewInfo.fov + _controller.TriggerStick*_fovSpeed*Time.deltaTime,2, 90);
        else
          _viewInfo.py = Mathf.Clamp(_viewInfo.py+_controller.TriggerStick*_upSpeed*Time.deltaTime, 0.1f, 3f);
        changed = true;
      }

      if(changed)
      {
        OnChanged?.Invoke();
        Refresh();
      }
      else if(_replayManager.Speed == 0)
        Refresh();
      
      machineReplayManager.EnableRender(true);
    }

    public void ForceChanged()
    {
      OnChanged?.Invoke();
    }

    private void OnDestroy()
    {
      _replayManager.OnPostMove -= Refresh;
    }

    public int Type => 0;

    public object CurrentValue => _viewInfo;

    public event System.Action OnChanged;

    public void SendInput(bool state) {
      _sendInput = state;
    }

    public void Interpolate(VShot shot, VKeyFrame k1, VKeyFrame k2, float lerp)
    {
      // Keys must hold ViewInfo values. Attached and target come from the shot, and Refresh picks
      // up those changes through CheckAttachChanged.
      var v1 = (ViewInfo)k1.value;
      var v2 = (ViewInfo)k2.value;
      // The second key is taken the short way round the wrap, so the lerp crosses it.
      v2.pz = v1.pz + Modulo(v2.pz - v1.pz);
      _viewInfo.Interpolate(shot, v1, v2, lerp);
      _currentNoise = noiseProfiles[shot.noise];
    }

    /// <summary>
    /// Returns how far pz moved in meters, so the same shift can be applied to keyframes with
    /// OffsetZ. Attaching a bike returns 0.
    /// </summary>
    public float SetAttached(int newAttached)
    {
      var offset = 0f;
      if(_viewInfo.attached != newAttached)
      {
        if(newAttached == -1)
        {
          // Detaching keeps the camera at the same place on track. With pz 5 and the bike at 300
          // m, absolute progress is 305 before and 5 after, so offset is 300 and pz becomes 305.
          offset = ProgressInMeter(_viewInfo.attached >= 0 ? attached : null);
          _viewInfo.attached = newAttached;
          machineReplayManager.PrepareTargets(_viewInfo.attached, _viewInfo.target);
          _hint = -1;
          offset -= ProgressInMeter(_viewInfo.attached >= 0 ? attached : null);
          SetPositionZ(_viewInfo.pz + offset);
        } else
        {
          var target = _viewInfo.target;
          // Attaching to a new bike restarts from the default placement but keeps the view angle,
          // zoom, framing and current target.
          ResetViewInfo();
          _viewInfo.target = target;
          _viewInfo.attached = newAttached;
        }
        OnChanged?.Invoke();
        Refresh();
      }
      return offset;
    }

    public void SetTarget(int newTarget)
    {
      var rot = cam.transform.rotation;
      JLog($"ViewRotation: {rot.eulerAngles.x},{rot.eulerAngles.y}, {rot.eulerAngles.z}");
      var targetRef = _viewInfo.target;
      JLog($"SetTarget({targetRef}->{newTarget} ");
      if(_viewInfo.target != newTarget)
      {
        if(newTarget == -1)
        {
          // Copying the camera's world rotation into bodyDirection and reading it back as local
          // angles lets free look start exactly where the target-following view was pointing.
          bodyDirection.rotation = rot;
          var angles = bodyDirection.localRotation.eulerAngles;
          _viewInfo.ex = angles.x;
          _viewInfo.ey = angles.y;
          _viewInfo.ez = angles.z;
        }
        _viewInfo.target = newTarget;
        machineReplayManager.PrepareTargets(_viewInfo.attached, _viewInfo.target);
        
        if(newTarget >= 0)
        {
          lookAt.parent = target;
          lookAt.localPosition = Vector3.zero;
        } else
        {
          // Placed 10 units ahead of bodyDirection, lookAt makes the composer aim along
          // bodyDirection's forward axis.
          lookAt.parent = bodyDirection;
          lookAt.localPosition = 10*Vector3.forward;
        }
        OnChanged?.Invoke();
        Refresh();
      }
    }

    private void ResetViewInfo()
    {
      var oldViewInfo = _viewInfo;
      _viewInfo = _defaultViewInfo;
      _viewInfo.ex = oldViewInfo.ex;
      _viewInfo.ey = oldViewInfo.ey;
      _viewInfo.ez = oldViewInfo.ez;
      _viewInfo.fov = oldViewInfo.fov;
      _viewInfo.hFraming = oldViewInfo.hFraming;
      _viewInfo.vFraming = oldViewInfo.vFraming;
    }

    public void SetTimeModifier(float value)
    {
      if(_viewInfo.time != value)
      {
        _viewInfo.time = value;
        OnChanged?.Invoke();
      }
    }

    /// <summary>
    /// pz is relative to the attached bike when one is given, so the result is absolute track
    /// progress, wrapped by Modulo.
    /// </summary>
    private float ProgressInMeter(Transform attached)
    {
      var p = _viewInfo.pz;
      if(attached != null)
      {
        _hint = trackInfo.NearestTrackSegment(attached.position, _hint);
        p +=trackInfo.ProgressFromStartLineInMeters(attached.position, _hint, out var _);
      }
      
      return Modulo(p);
    }

    private void SetPositionZ(float z)
    {
      _viewInfo.pz = Modulo(z);
    }

    /// <summary>
    /// Wraps z into -Length/2..Length/2. On a 1000 m track, 700 becomes -300. Keys at 450 and -450
    /// in Interpolate become 450 and 550, so the blend moves 100 m forward across the wrap.
    /// </summary>
    private float Modulo(float z)
    {
      while(z > trackInfo.Length / 2)
        z -= trackInfo.Length;
      while(z < -trackInfo.Length / 2)
        z += trackInfo.Length;
      return z;
    }

    private int _previousAttached = -1;
    private int _previousTarget   = -1;

    /// <summary>
    /// Interpolate sets attached and target directly. Comparing them with the last seen values lets
    /// Refresh update replay targets and re-parent lookAt the way SetTarget does.
    /// </summary>
    private void CheckAttachChanged()
    {
      var attChanged = _previousAttached != _viewInfo.attached;
      var ttargChanged = _previousTarget != _viewInfo.target;
      if(attChanged || ttargChanged)
        machineReplayManager.PrepareTargets(_viewInfo.attached, _viewInfo.target);
      if(ttargChanged)
      {
        if(_viewInfo.target >= 0)
        {
          lookAt.parent = target;
          lookAt.localPosition = Vector3.zero;
        } else
        {
          lookAt.parent = bodyDirection;
          lookAt.localPosition = 10*Vector3.forward;
        }
      }
      _previousAttached = _viewInfo.attached;
      _previousTarget = _viewInfo.target;
    }
    
    [ContextMenu("Refresh")]
    public void Refresh()
    {
      CheckAttachChanged();
      {
        // Track position comes from absolute progress and the across value px. py then lifts it
        // along the track's up vector, and body faces the track's forward direction.
        var position = trackInfo.GetPositionFromLength(ProgressInMeter(_viewInfo.attached>=0?attached:null),
          out var up, out var forward,false, _viewInfo.px);
        //intern offset
        position += _viewInfo.py*up;
        body.position = position;
        body.rotation = Quaternion.LookRotation(forward, up);
      }
      if(_viewInfo.target >= 0)
      {
        _composer.m_ScreenX = _viewInfo.hFraming;
        _composer.m_ScreenY = _viewInfo.vFraming;
      } else
      {
        bodyDirection.localRotation = Quaternion.Euler(_viewInfo.ex,_viewInfo.ey,_viewInfo.ez);
        _composer.m_ScreenX = 0.5f;
        _composer.m_ScreenY = 0.5f;
      }
      _zoomCam.m_MaxFOV = _viewInfo.fov;
      _zoomCam.m_MinFOV = _viewInfo.fov;
      // A time of zero or less gives the normal speed modifier of 1.
      _replayManager.SpeedModifier = _viewInfo.time > 0 ? _viewInfo.time : 1;
    }

    public void OffsetZ(VKeyFrame key, float deltaAttached)
    {
      // key.value holds a boxed struct, so the changed copy must be stored back.
      var v = (ViewInfo)key.value;
      v.pz = Modulo(v.pz + deltaAttached);
      key.value = v;
    }

    private BikeEngine GetTarget(int index)
    {
      if(index < 0 || index >= _replayManager.ReplayOpponents.Count) return null;
      return _replayManager.ReplayOpponents[index].bike;
    }
  }
}
