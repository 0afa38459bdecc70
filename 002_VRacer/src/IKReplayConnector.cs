/*
 * Drives an IKPoseCharacter from a BikeEngine's bank and acceleration. Whenever the bike's mode
 * changes, an idle-to-running weight is tweened toward 1 for Running and 0 otherwise, over 2 s. At
 * full weight the character follows the bike, with forward position smoothed. Below full weight,
 * its values are mixed by that weight between a randomly wandering idle target and the bike's
 * values.
 */
using UnityEngine;
using DG.Tweening;

public class IKReplayConnector : MonoBehaviour {
    [SerializeField]
    IKPoseCharacter _blender;
    [SerializeField]
    BikeEngine _bike;
    [SerializeField]
    SpeedMode _current;

    [SerializeField]
    float _idleToRunning;

    Vector3 _idleAnimation;
    DG.Tweening.Tween _animation;

    private void Update() {
        // _current starts as EngineOff, so the first tween fires only when the bike's mode differs
        // from that.
        if(_bike.CurrentMode != _current) {
            _current = _bike.CurrentMode;
            DG.Tweening.DOTween.To(() => _idleToRunning, (x) => _idleToRunning = x, 
                _current == SpeedMode.Running ? 1 : 0, 2f);
        }

        if (_blender == null) {
            _blender = GetComponentInChildren<IKPoseCharacter>();
        }

        if (_bike != null && _blender != null) {
            //if is running, go runinng
            //if isn't, or is slowing down, go idle
            if(_idleToRunning == 1) {
                _blender.sidePosition = -_bike.BankAmount;
                // Lerping by 0.1 each frame closes a tenth of the remaining gap to the
                // acceleration.
                _blender.forwardPosition = Mathf.Lerp(_blender.forwardPosition, _bike.Acceleration, 0.1f);
                _blender.headDirection = _blender.sidePosition;
            }
            else {
                // The head direction and the side position both use -BankAmount.
                _blender.sidePosition = Mathf.Lerp(_idleAnimation.x, -_bike.BankAmount, _idleToRunning);
                _blender.forwardPosition = Mathf.Lerp(_idleAnimation.y, _bike.Acceleration, _idleToRunning);
                _blender.headDirection = Mathf.Lerp(_idleAnimation.z, -_bike.BankAmount, _idleToRunning);
                RandomIdle();
            }
        }
    }

    void RandomIdle() {
        if(_animation != null) {
            return;
        }
        _animation = null;
        // The int overload of Random.Range excludes its maximum, so each idle tween lasts 1 or 2
        // seconds.
        var time = Random.Range(1, 3);

        // The idle vector holds side, forward and head values in x, y and z. A new target starts
        // only after the previous tween completes and clears _animation.
        _animation = DG.Tweening.DOTween.To(() => _idleAnimation, (x) => _idleAnimation = x, new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(0.3f, 0.4f), Random.Range(-2f, 2f)), time)
            .OnComplete(() => {
                _animation = null;
            });
    }

    private void Awake() {
        _current = SpeedMode.EngineOff;
        if (_bike == null) {
            _bike = GetComponent<BikeEngine>();
        }

        // Without a bike, the component disables itself so Update never reads a missing engine.
        if (_bike == null) {
            enabled = false;
            return;
        }
    }
}
