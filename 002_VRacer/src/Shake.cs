/*
 * Moves this object's local position away from its start by adding three offsets: a collision
 * shake fading over shakeDuration, a border rumble while the main bike rides the borders above
 * speed 30, and a forward push shaped by the speedUp curve after a turbo. Start hooks the shake
 * and turbo events of the main bike's BikeFx and also needs its BikeFloorCollision and Gears.
 * LateUpdate combines the offsets and records the resulting per-frame movement in
 * shakeAcceleration.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Shake : MonoBehaviour
{
    public float shakeDuration = 0f;

    private float _shakeRemainingTime = 0f;

    private Vector3 originalPos;

    [Header("Borders shake")]
    public float shakeAmount = 0.7f;
    public float shakeBorderAmount = 0.02f;
    public float decreaseFactor = 1.0f;



    [Header("Speed up")]
    public AnimationCurve speedUp;
    public float speedUpAmplitude = 0.1f;
    public float speedUpDuration = 0.5f;

    [Header("External forces")]
    public Vector3 shakeAcceleration;
    public float shakeAccelerationFactor = 1f;


    [SerializeField] private float _speedUpRemainingTime;

    private BikeFloorCollision _bikeFloor;
    private Gears _gears;

    private Vector3 _quickShakeOffset;
    private Vector3 _borderShakeOffset;
    private Vector3 _speedOffset;

    private float _lastShake;

    void Start()
    {
        _bikeFloor = Globals.MainBike.GetComponent<BikeFloorCollision>();
        _gears = Globals.MainBike.GetComponent<Gears>();

        var bikeFx = Globals.MainBike.GetComponent<BikeFx>();
        bikeFx.OnShake += StartCollisionShake;
        bikeFx.OnTurbo += StartSpeedUp;

        originalPos = transform.localPosition;
    }

    /// <summary>
    /// Clearing the offsets means re-enabling does not resume from an old displacement. originalPos
    /// is captured only once, in Start.
    /// </summary>
    private void OnEnable()
    {
        _borderShakeOffset = Vector3.zero;
        _quickShakeOffset = Vector3.zero;
        _speedOffset = Vector3.zero;
    }

    void LateUpdate()
    {
        {
            if (_speedUpRemainingTime > 0)
            {
                DoSpeedUp();
            }
            DoShake();

            var lastPos = transform.localPosition;
            transform.localPosition = originalPos + shakeAmount * _quickShakeOffset + shakeBorderAmount * _borderShakeOffset + _speedOffset;
            // The change in position is per frame, not divided by time. For example, moving 0.002
            // units with factor 1 gives a magnitude of 2.
            shakeAcceleration = 1000*(transform.localPosition - lastPos)* shakeAccelerationFactor;
        }
    }


    void StartCollisionShake()
    {
        _shakeRemainingTime = shakeDuration;
    }

    public float borderShakeDeltaTime = 0.1f;
    public float borderShakeDampening = 0.9f;

    private float _time;
    private Vector3 _borderShakeTarget;
    void DoShake()
    {
        // A new random target inside the unit sphere is picked every borderShakeDeltaTime seconds.
        // Between picks, the offset keeps 90% of its value (with dampening 0.9) and moves 10%
        // toward the target each frame.
        if (debugBorderShake || (_bikeFloor.OnBorders && _gears.CurrentSpeed > 30))
        {
            if (Time.time - _time > borderShakeDeltaTime)
            {
                _time = Time.time;
                _borderShakeTarget = Random.insideUnitSphere;
            }

            _borderShakeOffset = Vector3.Lerp(_borderShakeTarget, _borderShakeOffset, borderShakeDampening);
        }
        else
        {
            // Off the borders, the rumble decays by 10% per frame and snaps to zero once its
            // length falls below about 0.032.
            _borderShakeOffset *= .9f;
            if (_borderShakeOffset.sqrMagnitude < .001f) _borderShakeOffset = Vector3.zero;
        }

        // The amplitude shrinks linearly with the remaining time. For example, 0.25 s left of 0.5
        // s scales a random unit-sphere point by 0.5. With shakeDuration 0, a collision produces
        // no shake.
        _quickShakeOffset = _shakeRemainingTime > 0 ? Random.insideUnitSphere * _shakeRemainingTime / shakeDuration : Vector3.zero;
        
        _shakeRemainingTime -= Time.deltaTime;
    }

    void StartSpeedUp()
    {
        _speedUpRemainingTime = speedUpDuration;
    }

    void DoSpeedUp()
    {
        // The curve is sampled at progress 0 to 1. With a duration of 0.5 and 0.4 s remaining, it
        // is sampled at 0.2. The offset is cleared once time runs out, and after that LateUpdate
        // no longer calls this method.
        _speedOffset = speedUpAmplitude * speedUp.Evaluate(1f - _speedUpRemainingTime / speedUpDuration) * Vector3.forward;

        _speedUpRemainingTime -= Time.deltaTime;
        if (_speedUpRemainingTime < 0)
        {
            _speedOffset = Vector3.zero;
        }
    }

    public bool debugBorderShake = false;
}
