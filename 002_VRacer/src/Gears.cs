using System;
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using UnityEngine;

/// <summary>
/// The bike's engine and gear box. Speeds are in km/h. The owner calls UpdateSpeed once per fixed
/// step with the rider's input (0.5 is neutral, above it throttle, below it brake); the engine
/// pushes with EnginePower times the current gear's curve at the engine's rpm, the brakes pull with
/// the settings' brake curve, and the top speed is the settings' MaxPossibleSpeed scaled by the
/// ground's transmission (border, sand, bank), the energy and the AI factor. The rpm follows the
/// wheel speed through the gear's ratio, and the automatic box shifts up at GearUpRPM and down at
/// GearDownRPM.
/// Being enabled means the engine runs: enabling raises OnStart, disabling OnStop.
/// </summary>
public class Gears : MonoBehaviour
{
    public GearSettingsData gearSettings;
    public bool automaticShift = true;

    /// <summary>
    /// Share of the engine the AI (or the training assistance) allows, 1 for full power.
    /// </summary>
    public float aiTransmission = 1f;

    /// <summary>
    /// Share of the engine left by the bike's energy, 1 for full power.
    /// </summary>
    public float energyTransmissionMultiplier = 1f;

    public event Action OnStart;
    public event Action OnStop;
    public event Action OnGearUp;
    public event Action OnGearDown;
    public event Action OnTurbo;

    private BikeSettingsData _modifier;

    private float _speed;
    private int _gear;
    private float _shiftTimer;

    private float _trackTransmission = 1f;
    private float _bankPenalty;
    private float _penaltyTimer;

    private float _turboTimer;
    private float _turboDuration = 1f;
    private float _turboStrength;

    private float _dropRemaining;
    private float _dropRate;

    private Coroutine _deceleration;
    private float _decelerationFrom;
    private float _decelerationTarget;
    private float _decelerationTime;
    private float _decelerationElapsed;

    private float _accelerationSinceLastFrame;
    private float _hudAcceleration;
    private float _throttle;

    private InputSmootherController _accelerationSmoother;
    private InputSmootherController _brakeSmoother;

    /// <summary>
    /// Multipliers applied on top of the gear settings (engine, speed, brake, handling).
    /// </summary>
    public BikeSettingsData Modifier
    {
        get => _modifier;
        set => _modifier = value;
    }

    public float CurrentSpeed
    {
        get => _speed;
        set => _speed = Mathf.Max(0f, value);
    }

    /// <summary>
    /// The speed the bike moves at, turbo included.
    /// </summary>
    public float CurrentRawSpeed => _speed;

    /// <summary>
    /// The speed without what a turbo (or the momentum left from one) adds above the top speed the
    /// engine can reach here.
    /// </summary>
    public float CurrentSpeedWithoutTurbo => gearSettings != null ? Mathf.Min(_speed, TopSpeed(Drive)) : _speed;

    /// <summary>
    /// Gear engaged, from 1.
    /// </summary>
    public int CurrentGear => _gear + 1;

    public float EngineRPM => gearSettings != null ? Mathf.Clamp(SpeedToRPM(_speed, _gear), 0f, MaxRPM) : 0f;

    public float NormalizedEngineRPM => gearSettings != null && MaxRPM > 0 ? EngineRPM / MaxRPM : 0f;

    public float NormalizedSpeed => gearSettings != null && MaxSpeed > 0 ? _speed / MaxSpeed : 0f;

    /// <summary>
    /// Strength of the turbo now: its full strength when fired, down to 0 at its end.
    /// </summary>
    public float TurboTransmission => _turboTimer > 0 ? _turboStrength * _turboTimer / _turboDuration : 0f;

    /// <summary>
    /// What the ground lets through, 0 to 1: lowered on borders, on sand, after a shortcut and
    /// while banking.
    /// </summary>
    public float Transmission => _trackTransmission * (1f - _bankPenalty);

    /// <summary>
    /// Share of the engine that drives the bike: the ground's transmission, the energy and the AI
    /// factor.
    /// </summary>
    private float Drive => Transmission * energyTransmissionMultiplier * aiTransmission;

    /// <summary>
    /// Change of speed (km/h) in the last UpdateSpeed.
    /// </summary>
    public float AccelerationSinceLastFrame => _accelerationSinceLastFrame;

    /// <summary>
    /// Smoothed acceleration for the dash board, -1 (full brake) to 1 (full engine).
    /// </summary>
    public float AccelerationForHeadUpDisplay => _hudAcceleration;

    /// <summary>
    /// Turning speed in degrees a second at full bank, at the current speed and throttle.
    /// </summary>
    public float MaxRotationSpeed => gearSettings != null ? gearSettings.GetMaxRotationAngleAtSpeed(_speed, _throttle) * Handling : 0f;

    private float EnginePowerMultiplier => _modifier != null ? _modifier.enginePowerMultiplier : 1f;
    private float SpeedMultiplier => _modifier != null ? _modifier.speedMultiplier : 1f;
    private float BrakeMultiplier => _modifier != null ? _modifier.brakePowerMultiplier : 1f;
    private float Handling => _modifier != null ? _modifier.handlingMultiplier : 1f;

    private float MaxRPM => gearSettings.MaxRPM_With_Settings * SpeedMultiplier;
    private float MaxSpeed => gearSettings.MaxPossibleSpeed * SpeedMultiplier;
    private int GearCount => gearSettings.GearSettings != null ? gearSettings.GearSettings.Length : 0;

    private void OnEnable()
    {
        OnStart?.Invoke();
    }

    private void OnDisable()
    {
        OnStop?.Invoke();
    }

    /// <summary>
    /// Takes the gear settings of the current game (a copy, so a race may change them) and resets.
    /// </summary>
    public void SetGearSettings()
    {
        GearSettingsData current = Globals.CurrentGearSettings;
        if (current != null)
        {
            gearSettings = Instantiate(current);
        }
        if (gearSettings != null)
        {
            automaticShift = gearSettings.automaticShift;
        }
        DoReset();
    }

    public void DoReset()
    {
        if (_deceleration != null)
        {
            StopCoroutine(_deceleration);
            _deceleration = null;
        }
        _speed = 0;
        _gear = 0;
        _shiftTimer = 0;
        _trackTransmission = 1f;
        _bankPenalty = 0;
        _penaltyTimer = 0;
        _turboTimer = 0;
        _dropRemaining = 0;
        _dropRate = 0;
        _accelerationSinceLastFrame = 0;
        _hudAcceleration = 0;
        _throttle = 0;
        _accelerationSmoother = null;
        _brakeSmoother = null;
    }

    /// <summary>
    /// One step with one input: 0.5 coasts, 1 is full throttle, 0 full brake. Returns the
    /// acceleration in km/h a second.
    /// </summary>
    public float UpdateSpeed(float input)
    {
        return UpdateSpeed(Mathf.Clamp01(2f * input - 1f), Mathf.Clamp01(1f - 2f * input));
    }

    /// <summary>
    /// One step with throttle and brake, each 0 to 1. Returns the acceleration in km/h a second.
    /// </summary>
    public float UpdateSpeed(float accelerationInput, float brakeInput)
    {
        float dt = Time.deltaTime;
        if (gearSettings == null || dt <= 0)
        {
            _accelerationSinceLastFrame = 0;
            return 0;
        }
        float before = _speed;

        if (_turboTimer > 0)
        {
            _turboTimer = Mathf.Max(0, _turboTimer - dt);
        }

        if (_deceleration != null)
        {
            _decelerationElapsed += dt;
            _speed = Mathf.Lerp(_decelerationFrom, _decelerationTarget, _decelerationTime > 0 ? _decelerationElapsed / _decelerationTime : 1f);
            _throttle = 0;
            _shiftTimer -= dt;
            if (automaticShift)
            {
                Shift(_speed, ref _gear, ref _shiftTimer, true);
            }
        }
        else
        {
            _throttle = Smooth(ref _accelerationSmoother, gearSettings.accelerationInput, Mathf.Clamp01(accelerationInput));
            float brake = Smooth(ref _brakeSmoother, gearSettings.brakeInput, Mathf.Clamp01(brakeInput));
            Step(ref _speed, ref _gear, ref _shiftTimer, _throttle, brake, dt, Drive, TurboTransmission, automaticShift, true);

            if (_dropRemaining > 0)
            {
                float drop = Mathf.Min(_dropRemaining, _dropRate * dt);
                _speed = Mathf.Max(0, _speed - drop);
                _dropRemaining -= drop;
            }
        }

        _accelerationSinceLastFrame = _speed - before;
        float acceleration = _accelerationSinceLastFrame / dt;
        float power = Mathf.Max(1f, gearSettings.EnginePower * EnginePowerMultiplier);
        _hudAcceleration = Mathf.Lerp(_hudAcceleration, Mathf.Clamp(acceleration / power, -1f, 1f), 0.1f);
        return acceleration;
    }

    /// <summary>
    /// Updates the transmission from where the bike rides: on a border (distanceFromTrack above 0,
    /// the distance cut) it drops to transmissionOnBorders within transmissionOnBordersTime, and a
    /// cut deeper than penaltyShortcut.x keeps it there for penaltyTime (longer the deeper, up to
    /// penaltyShortcut.y); on sand it drops to transmissionOnSand; elsewhere it comes back to full
    /// within transmissionRefillTime. Banking costs up to transmissionBankPenalty, coming in and
    /// going out over their times.
    /// </summary>
    public void UpdateTransmission(float distanceFromTrack, bool onSand, float bankAmount)
    {
        if (gearSettings == null)
        {
            return;
        }
        float dt = Time.deltaTime;
        float target = 1f;
        if (distanceFromTrack > 0)
        {
            target = gearSettings.transmissionOnBorders;
            if (distanceFromTrack > gearSettings.penaltyShortcut.x)
            {
                float depth = Mathf.InverseLerp(gearSettings.penaltyShortcut.x, gearSettings.penaltyShortcut.y, distanceFromTrack);
                _penaltyTimer = Mathf.Max(_penaltyTimer, Mathf.Lerp(gearSettings.penaltyTime.x, gearSettings.penaltyTime.y, depth));
            }
        }
        if (_penaltyTimer > 0)
        {
            _penaltyTimer -= dt;
            target = Mathf.Min(target, gearSettings.transmissionOnBorders);
        }
        if (onSand)
        {
            target = Mathf.Min(target, gearSettings.transmissionOnSand);
        }

        if (target < _trackTransmission)
        {
            float rate = (1f - target) / Mathf.Max(0.01f, gearSettings.transmissionOnBordersTime);
            _trackTransmission = Mathf.MoveTowards(_trackTransmission, target, rate * dt);
        }
        else
        {
            _trackTransmission = Mathf.MoveTowards(_trackTransmission, target, dt / Mathf.Max(0.01f, gearSettings.transmissionRefillTime));
        }

        float bankTarget = Mathf.Clamp01(Mathf.Abs(bankAmount)) * gearSettings.transmissionBankPenalty;
        float bankTime = bankTarget > _bankPenalty ? gearSettings.transmissionBankPenaltyTimeIn : gearSettings.transmissionBankPenaltyTimeOut;
        _bankPenalty = Mathf.MoveTowards(_bankPenalty, bankTarget, gearSettings.transmissionBankPenalty * dt / Mathf.Max(0.01f, bankTime));
    }

    /// <summary>
    /// Fires a turbo (super: the stronger, longer one). While it lasts the top speed is raised by
    /// its strength and the engine gets extra push, fading to nothing at its end; a turbo brings
    /// the bike up to at least turboMinimumSpeed of its top speed.
    /// </summary>
    public void Turbo(bool super)
    {
        if (gearSettings == null)
        {
            return;
        }
        _turboStrength = super ? gearSettings.transmissionSuperTurbo : gearSettings.transmissionTurbo;
        _turboDuration = Mathf.Max(0.01f, super ? gearSettings.transmissionSuperTurboTime : gearSettings.transmissionTurboTime);
        _turboTimer = _turboDuration;
        OnTurbo?.Invoke();
    }

    /// <summary>
    /// Takes away a share (0 to 1) of the current speed over the given time, the engine still
    /// running.
    /// </summary>
    public void DropSpeed(float percentage, float time)
    {
        float amount = Mathf.Clamp01(percentage) * _speed;
        if (time <= 0)
        {
            _speed -= amount;
            _dropRemaining = 0;
            return;
        }
        _dropRemaining = amount;
        _dropRate = amount / time;
    }

    /// <summary>
    /// Brings the speed to the target in a straight line over the given time (the engine no longer
    /// drives), then calls the callback.
    /// </summary>
    public void Decelerate(float time, float targetSpeed, Action callback = null)
    {
        if (_deceleration != null)
        {
            StopCoroutine(_deceleration);
            _deceleration = null;
        }
        _decelerationFrom = _speed;
        _decelerationTarget = Mathf.Max(0, targetSpeed);
        _decelerationTime = Mathf.Max(0, time);
        _decelerationElapsed = 0;
        _dropRemaining = 0;
        _deceleration = StartCoroutine(DoDecelerate(callback));
    }

    private IEnumerator DoDecelerate(Action callback)
    {
        if (_decelerationTime > 0)
        {
            yield return new WaitForSeconds(_decelerationTime);
        }
        _speed = _decelerationTarget;
        _deceleration = null;
        callback?.Invoke();
    }

    /// <summary>
    /// After the end of race slowdown: keeps slowing the bike to a stop at endOfRaceDeceleration.
    /// </summary>
    public void KeepDeceleratingEndOfRace()
    {
        if (gearSettings == null || _deceleration != null)
        {
            return;
        }
        _speed = Mathf.MoveTowards(_speed, 0, gearSettings.endOfRaceDeceleration * Time.deltaTime);
        if (automaticShift)
        {
            Shift(_speed, ref _gear, ref _shiftTimer, true);
        }
    }

    public void ManualGearUp()
    {
        if (gearSettings != null && _gear < GearCount - 1)
        {
            _gear++;
            _shiftTimer = gearSettings.gearUpShiftDelay;
            OnGearUp?.Invoke();
        }
    }

    public void ManualGearDown()
    {
        if (gearSettings != null && _gear > 0)
        {
            _gear--;
            _shiftTimer = gearSettings.gearDownShiftDelay;
            OnGearDown?.Invoke();
        }
    }

    /// <summary>
    /// Radius in metres of the turn the bike makes at the current speed with the given bank;
    /// infinite when riding straight.
    /// </summary>
    public float CurrentRotationRadius(float bankAmount)
    {
        float degreesPerSecond = MaxRotationSpeed * Mathf.Abs(bankAmount);
        if (degreesPerSecond < 0.0001f)
        {
            return float.PositiveInfinity;
        }
        return (_speed / 3.6f) / (degreesPerSecond * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Simulates full throttle from standstill (or, with brake, full brake from top speed) with
    /// these settings and returns the speed over time; lines gets the times of the gear changes,
    /// as shares (0 to 1) of the whole run.
    /// </summary>
    public AnimationCurve ComputeAccelerationCurve(out List<float> lines, bool brake = false)
    {
        lines = new List<float>();
        AnimationCurve curve = new AnimationCurve();
        if (gearSettings == null || GearCount == 0)
        {
            return curve;
        }
        float dt = Time.fixedDeltaTime > 0 ? Time.fixedDeltaTime : 0.02f;
        float top = MaxSpeed;
        float speed = brake ? top : 0f;
        int gear = brake ? GearCount - 1 : 0;
        float shiftTimer = 0;
        float time = 0;
        List<float> shifts = new List<float>();
        curve.AddKey(0, speed);
        int maxSteps = Mathf.CeilToInt(120f / dt);
        for (int i = 1; i <= maxSteps; i++)
        {
            int previousGear = gear;
            float previousSpeed = speed;
            Step(ref speed, ref gear, ref shiftTimer, brake ? 0f : 1f, brake ? 1f : 0f, dt, 1f, 0f, true, false);
            time += dt;
            if (gear != previousGear)
            {
                shifts.Add(time);
            }
            if (i % 5 == 0)
            {
                curve.AddKey(time, speed);
            }
            bool done = brake ? speed <= 0 : speed >= top * 0.99f;
            if (done || Mathf.Abs(speed - previousSpeed) < 0.00001f)
            {
                break;
            }
        }
        if (curve.keys[curve.length - 1].time < time)
        {
            curve.AddKey(time, speed);
        }
        foreach (float t in shifts)
        {
            lines.Add(time > 0 ? t / time : 0);
        }
        return curve;
    }

    /// <summary>
    /// Speed (km/h) to engine rpm in a gear: wheel turns a minute times the gear's ratio.
    /// </summary>
    private float SpeedToRPM(float speed, int gear)
    {
        float wheel = gearSettings.wheelRadius * Mathf.PI * 2f * 0.06f;
        if (wheel <= 0)
        {
            return 0;
        }
        return speed / wheel * Ratio(gear);
    }

    private float Ratio(int gear)
    {
        if (GearCount == 0)
        {
            return 1f;
        }
        GearData data = gearSettings.GearSettings[Mathf.Clamp(gear, 0, GearCount - 1)];
        return data != null && data.ratio > 0 ? data.ratio : 1f;
    }

    private float TopSpeed(float transmission)
    {
        return MaxSpeed * transmission;
    }

    /// <summary>
    /// Advances speed, gear and shift timer by one step.
    /// </summary>
    private void Step(ref float speed, ref int gear, ref float shiftTimer, float throttle, float brake, float dt, float transmission, float turbo, bool automatic, bool raiseEvents)
    {
        float maxRpm = MaxRPM;
        float rpm = SpeedToRPM(speed, gear);
        float torque = 0;
        if (rpm < maxRpm && GearCount > 0)
        {
            GearData data = gearSettings.GearSettings[Mathf.Clamp(gear, 0, GearCount - 1)];
            torque = data != null && data.curve != null && data.curve.length > 0 ? Mathf.Max(0, data.curve.Evaluate(maxRpm > 0 ? rpm / maxRpm : 0)) : 1f;
        }
        float acceleration = gearSettings.EnginePower * EnginePowerMultiplier * torque * throttle * transmission;
        float limit = TopSpeed(transmission);

        if (turbo > 0)
        {
            acceleration += turbo * MaxSpeed / _turboDuration;
            float minimum = gearSettings.turboMinimumSpeed * MaxSpeed;
            if (speed < minimum && _turboTimer > 0)
            {
                acceleration = Mathf.Max(acceleration, (minimum - speed) / _turboTimer);
            }
            limit = Mathf.Max(limit * (1f + turbo), minimum);
        }

        float deceleration = 0;
        if (brake > 0)
        {
            deceleration = (gearSettings.BrakeSettings != null ? gearSettings.Brake(speed, brake) : gearSettings.brakePower * gearSettings.BikeSettings.brakePowerMultiplier * brake) * BrakeMultiplier;
        }

        speed += (acceleration - deceleration) * dt;
        if (speed > limit)
        {
            speed = Mathf.Lerp(speed, limit, gearSettings.overspeedDampening);
        }
        speed = Mathf.Max(0, speed);

        shiftTimer -= dt;
        if (automatic)
        {
            Shift(speed, ref gear, ref shiftTimer, raiseEvents);
        }
    }

    /// <summary>
    /// Automatic box: below GearDownRPM it goes down as many gears as needed (without going past
    /// GearUpRPM in the lower gear), at GearUpRPM it goes up one gear once the last shift's delay
    /// is over, and past the rev limit (a sudden gain of speed) straight up to a gear that can
    /// take it.
    /// </summary>
    private void Shift(float speed, ref int gear, ref float shiftTimer, bool raiseEvents)
    {
        if (GearCount == 0)
        {
            return;
        }
        float maxRpm = MaxRPM;
        float upRpm = Mathf.Min(gearSettings.GearUpRPM, maxRpm * 0.999f);
        while (gear > 0 && SpeedToRPM(speed, gear) < gearSettings.GearDownRPM && SpeedToRPM(speed, gear - 1) < upRpm)
        {
            gear--;
            shiftTimer = gearSettings.gearDownShiftDelay;
            if (raiseEvents)
            {
                OnGearDown?.Invoke();
            }
        }
        if (shiftTimer <= 0 && gear < GearCount - 1 && SpeedToRPM(speed, gear) >= upRpm)
        {
            gear++;
            shiftTimer = gearSettings.gearUpShiftDelay;
            if (raiseEvents)
            {
                OnGearUp?.Invoke();
            }
        }
        while (gear < GearCount - 1 && SpeedToRPM(speed, gear) >= maxRpm)
        {
            gear++;
            shiftTimer = gearSettings.gearUpShiftDelay;
            if (raiseEvents)
            {
                OnGearUp?.Invoke();
            }
        }
    }

    private static float Smooth(ref InputSmootherController controller, InputSmoother smoother, float input)
    {
        if (smoother == null || smoother.curve == null || smoother.curve.length == 0)
        {
            return input;
        }
        if (controller == null)
        {
            controller = new InputSmootherController();
            controller.slider = smoother;
            controller.Reset();
        }
        return controller.Update(input);
    }
}
