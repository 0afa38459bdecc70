/*
 * Places an orbiting camera rig relative to the current track and lets six UI binder values
 * control it. Start waits for a BikeRigCircleController, then AttachControls subscribes one
 * handler per binder and fills the noise selector. Each handler maps a 0..1 slider value into its
 * working range. Refresh, which nothing here calls, turns rotation and distance into an offset
 * along the track and a position across it, then pushes framing, noise and a fixed field of view
 * to the Cinemachine components.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

namespace Meltetor {
  public class BikeRigCircle : JMonoBehaviour {

    public CinemachineVirtualCamera orbitCam;

    public CinemachineFollowZoom zoomCam;
    
    public Transform body;

    public NoiseSettings[] noiseProfiles;

    [Header("Interactive")]
    public float rotation;
    public float height;
    public float distance;
    public float hFraming;
    public float vFraming;
    public float fov;

    public PropertyController<int> noise = new PropertyController<int>();

    private BikeRigCircleController ctrl;
    private TrackInfo trackInfo;

    private int _hint;
    private bool _controlledByUser;

    private void Awake()
    {
      trackInfo = Track.currentTrack.TrackInfo;
    }

    private IEnumerator Start()
    {
      // FindObjectOfType with true also finds inactive objects, so the first loop only waits for
      // the controller to exist and the second waits for it to become active.
      while(FindObjectOfType<BikeRigCircleController>(true)==null)
        yield return new WaitForEndOfFrame();
      ctrl = FindObjectOfType<BikeRigCircleController>(true);
      while(!ctrl.gameObject.activeInHierarchy)
        yield return new WaitForEndOfFrame();

      AttachControls();
    }

    private void AttachControls()
    {
      _controlledByUser = true;
      // Each binder index has a fixed meaning: 0 rotation, 1 height, 2 horizontal framing, 3
      // distance, 4 field of view, 5 vertical framing. Once mapped, the defaults set here give
      // 180°, 0 m, 0.675, 10, 38.5 and 0.675.
      ctrl.binders[0].value.OnValueChanged += OnRotation;
      ctrl.binders[0].value.Value = 0.5f;
      ctrl.binders[1].value.OnValueChanged += OnHeight;
      ctrl.binders[1].value.Value = 0f;

      ctrl.binders[2].value.OnValueChanged += OnHFraming;
      ctrl.binders[2].value.Value = 0.75f;

      ctrl.binders[3].value.OnValueChanged += OnDistance;
      ctrl.binders[3].value.Value = 0f;

      ctrl.binders[4].value.OnValueChanged += OnFov;
      ctrl.binders[4].value.Value = 0.5f;

      ctrl.binders[5].value.OnValueChanged += OnVFraming;
      ctrl.binders[5].value.Value = 0.75f;

      var s = new string[noiseProfiles.Length];
      s[0] = "none";
      for (var i = 1; i < s.Length; i++)
        s[i] = noiseProfiles[i].name;
      ctrl.noiseSelector.Bind(noise, new Vector2Int(0,noiseProfiles.Length), s);
    }

    private void FixedUpdate()
    {
      // Auto-rotation at 30 degrees per unscaled second runs only until AttachControls sets the
      // user flag.
      if(_controlledByUser)
        return;
      rotation = (rotation + 30 * Time.unscaledDeltaTime) % 360;
    }

    private void OnDestroy()
    {
      if(ctrl != null)
      {
        ctrl.binders[0].value.OnValueChanged -= OnRotation;
        ctrl.binders[1].value.OnValueChanged -= OnHeight;
        ctrl.binders[2].value.OnValueChanged -= OnHFraming;
        ctrl.binders[3].value.OnValueChanged -= OnDistance;
        ctrl.binders[4].value.OnValueChanged -= OnFov;
        ctrl.binders[5].value.OnValueChanged -= OnVFraming;
      }
    }

    private void OnRotation(float x) {
      rotation = x * 360;
    }
    private void OnHeight(float x) {
      height = x * 5;
    }
    
    private void OnDistance(float x) {
      distance = Mathf.Lerp(10, 50, x);
    }

    private void OnHFraming(float x) {
      hFraming = Mathf.Lerp(0.15f, 0.85f, x);
    }
    
    private void OnVFraming(float x) {
      vFraming = Mathf.Lerp(0.15f, 0.85f, x);
    }

    private void OnFov(float x) {
      fov = Mathf.Lerp(2, 75, x);
    }

    public void Refresh()
    {
      // _hint carries the last found segment into the next nearest-segment search.
      _hint = trackInfo.NearestTrackSegment(transform.position, _hint);
      // Example: rotation 90 and distance 20 put the body 20 m ahead along the track at across
      // value 0.5. Rotation 0 gives no along offset and across value 1, and rotation 180 gives
      // across value 0.
      var pos = trackInfo.ProgressFromStartLineInMeters(transform.position, _hint, out var _) + distance * Mathf.Sin(Mathf.Deg2Rad *rotation);
      body.position = trackInfo.GetPositionFromLength(pos, out var up, out var forward, false, 0.5f + 0.5f * Mathf.Cos(Mathf.Deg2Rad *rotation));
      body.LookAt(transform.position + forward, up);
      body.Translate(0,height, 0, Space.World);
      var composer = orbitCam.GetCinemachineComponent<CinemachineComposer>();
      composer.m_ScreenX = hFraming;
      composer.m_ScreenY = vFraming;
      var noiseCam = orbitCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
      noiseCam.m_NoiseProfile = noiseProfiles[noise.Value];
      // Equal min and max field of view make the zoom component hold one fixed angle.
      zoomCam.m_MaxFOV = fov;
      zoomCam.m_MinFOV = fov;
    }

  }
}
