/*
 * Feeds steering values into an IKPoseBlender every frame. The values come from the head tracker,
 * or from the inspector tester sliders when the scene has no GameManager. The blender's finger
 * angle is tweened so the hands close whenever forward steering is positive.
 */
using DG.Tweening;
using UnityEngine;

public class IKPlayerConnector : MonoBehaviour {
    public IKPoseBlender _blender;
    [Range(-1, 1)]
    public float testerForward = 0;
    [Range(-1, 1)]
    public float testerSideWays = 0;
    bool _closed = false;
    Tween _t;
    [SerializeField]
    bool _debug;
    public BikeHeadTracker tracker;

    private void Awake() {
        _debug = false;
        if(FindObjectOfType<GameManager>() == null) {
            _debug = true;
        }
    }

    bool CloseHand {
        set {
            if(_closed != value) {
                _closed = value;
                if(_t != null) {
                    _t.Kill();
                }
                // The running tween is killed first so two tweens never fight over fingerAngle.
                // Closing goes to 60 over 0.5 s and opening goes to 10 over 0.2 s.
                _t = DOTween.To(() => _blender.fingerAngle, (x) => _blender.fingerAngle = x,
                    value ? 60 : 10, value ? 0.5f : 0.2f);
            }
        }
    }

    void Update() {
        if (_blender == null) {
            _blender = GetComponentInChildren<IKPoseBlender>();
        }
        _blender.steeringForward = _debug ? testerForward: tracker.ForwardClamped;
        _blender.steeringSides = _debug? testerSideWays : tracker.SideClamped;
        CloseHand = _blender.steeringForward > 0;
    }
}
