/*
 * Ties a virtual camera to a segment range of the current track. Prepare finds the track and
 * mirrors the authored range when the track runs in reverse, and Update and the gizmo call it
 * every time. Update maps the LookAt target onto the track and drives the CinemachineFollowZoom
 * width through the curve, while IsInRange tests segments against the mirrored range.
 */
using Cinemachine;
using UnityEngine;

public class CineMachineSceneView : MonoBehaviour
{
    public enum Mode
    {
        Both,
        Forward,
        Reverse
    }

    public enum Type
    {
        StartLine,
        Race
    }

    public Mode mode;
    public Type type = Type.Race;

    public int rangeStart;
    public int rangeEnd;

    [Header("Debug Tools")] public bool forceTargetInRange;
    [Range(0, 1)] public float debugProgress;

    [SerializeField] private int _rangeStart;
    [SerializeField] private int _rangeEnd;

    private float _p;
    private CinemachineVirtualCamera _cam;

    private Track _track;
    private CinemachineFollowZoom _ctrl;
    public AnimationCurve curve;
    public Vector2 ZoomWidthRange = new Vector2(-1, -1);
    private int _hint = -1;

    public CinemachineVirtualCamera VirtualCamera
    {
        get
        {
            if (_cam == null)
            {
                _cam = GetComponent<CinemachineVirtualCamera>();
            }

            return _cam;
        }
    }

    private void Awake()
    {
        _ctrl = GetComponent<CinemachineFollowZoom>();
        forceTargetInRange = false;
    }

    private void Prepare()
    {
        if (_track == null)
        {
            _track = Track.currentTrack;
        }

        if (_track == null)
        {
            _track = Track.FindTrack(false);
        }

        if (_track == null)
        {
            return;
        }

        if (_track.TrackInfo == null)
        {
            _track.PrepareTrackCurve(true);
        }

        // Example: with 100 segments and an authored range of 10 to 30, a reversed track yields 70
        // to 90, so start stays below end.
        _rangeStart = _track.reverse ? (_track.TrackInfo.Count - rangeEnd) : rangeStart;
        _rangeEnd = _track.reverse ? (_track.TrackInfo.Count - rangeStart) : rangeEnd;
    }

    private void OnDrawGizmosSelected()
    {
        Prepare();
        if (_track == null)
        {
            return;
        }

        if (forceTargetInRange && VirtualCamera.LookAt != null)
        {
            // This is an editor preview: debugProgress picks a segment in the range, and dividing
            // by the segment count gives a fraction along the track.
            _p = (Mathf.Lerp(_rangeStart, _rangeEnd, debugProgress)) / (_track.TrackInfo.Count);
            _track.TrackInfo.Position(_p, out Vector3 tp, out Vector3 tf);
            VirtualCamera.LookAt.position = tp;
            VirtualCamera.LookAt.LookAt(tp + tf);
        }

        Gizmos.color = Color.magenta;
        _track.DrawRange(_rangeStart, _rangeEnd, transform.position);
    }

    private void Update()
    {
        Prepare();
        if (_track != null && _ctrl != null && ZoomWidthRange.x >= 0 && VirtualCamera.LookAt != null)
        {
            float res = _track.NearestTrackSegmentDetailed(VirtualCamera.LookAt.position, _hint);
            // Wraps the result into 0 to Count, and its integer part becomes the hint for the next
            // search.
            res = res % _track.TrackInfo.Count;
            _hint = Mathf.FloorToInt(res);

            // r runs 0 to 1 across the range, so 75 in 70 to 90 gives 0.25. A negative
            // ZoomWidthRange.x skips this zoom entirely.
            float r = (res - _rangeStart) / (_rangeEnd - _rangeStart);
            _ctrl.m_Width = Mathf.Lerp(ZoomWidthRange.x, ZoomWidthRange.y, curve.Evaluate(r));
        }
    }

    public bool IsInRange(int seg)
    {
        return _rangeStart <= seg && seg < _rangeEnd;
    }
}
