/*
 * Bike physics tuning asset: RPM thresholds, gear ratios, transmission penalties and boosts,
 * braking, banking, drift and floor tuning, and curves. Speeds are derived as RPM divided by a
 * gear ratio, times the wheel circumference in metres, times 0.06; that factor turns metres per
 * minute into km/h (60 / 1000). The attached BikeSettings multipliers scale max RPM, engine power,
 * handling and brake power. InputSmootherController eases a raw input toward its target each
 * frame, using an InputSmoother's curve and timings.
 */
using System;
using UnityEngine;
using Meltetor;
using VRacer.DataModel;

[CreateAssetMenu(fileName = "GearSettings", menuName = "VRacer/GearSettingsData", order = 1)]
public class GearSettingsData : ScriptableObject
{
    BikeSettingsData _bikeSettings;
    /// <summary>
    /// If no BikeSettingsData has been assigned, a default in-memory instance is created on first
    /// access. This lets multiplier reads work on an asset that has none set.
    /// </summary>
    public BikeSettingsData BikeSettings
    {
        get
        {
            if (_bikeSettings == null)
            {
                _bikeSettings = (BikeSettingsData)CreateInstance(typeof(BikeSettingsData));
            }
            return _bikeSettings;
        }
        set => _bikeSettings = value;
    }

    public string desc = "250cc";
    public float MaxRPM = 12200f;
    public float GearUpRPM = 12000f;
    public float GearDownRPM = 6000f;
    public bool automaticShift = true;
    public float gearUpShiftDelay = .5f;
    public float gearDownShiftDelay = .5f;
    public float MaxRPM_With_Settings => MaxRPM * BikeSettings.speedMultiplier;

    public float transmissionOnBorders = .8f;
    public float transmissionOnSand = .3f;
    public float transmissionBankPenalty = .05f;
    public float transmissionBankPenaltyTimeIn = .5f;
    public float transmissionBankPenaltyTimeOut = 1.5f;
    public float transmissionOnBordersTime = 1f;
    public float transmissionRefillTime = 3f;

    public Vector2 penaltyShortcut = new Vector2(3, 15);
    public Vector2 penaltyTime = new Vector2(.5f, 6f);

	public float transmissionTurbo = .5f;
    public float transmissionSuperTurbo = .7f;
    public float transmissionTurboTime = 1f;
    public float transmissionSuperTurboTime = 2f;
    public float turboMinimumSpeed = .5f;

    /// <summary>
    /// The ratio of the last entry sets the top speed in MaxPossibleSpeed.
    /// </summary>
    public GearData[] GearSettings = new GearData[6];
    public float EnginePower => enginePower * BikeSettings.enginePowerMultiplier;
    public float enginePower = 30;


    public float brakePower = 10;
    [Tooltip("from 0 to 1, 1 means full brake")]
    public float autoBrake = .1f;
    public float overspeedDampening = 0.1f;

    #region banking

    public float bankMin = 30;
    public float bankMax = 60;
    [Header("Move bike up a bit to avoid pickups penetration")]
    public float floorOffset = 0;

    [Header("Rotate less when accelerating: 0.1 means you lose 10% of rotation when acceleration is fully pressed")]
    public float accelerationDriftingPercentage = .1f;
    public float driftBankThreshHold = .1f;
    public float driftSpeed = 3;
    public float driftReturnSpeed = 3;
    public float driftMax = 3;

    public float endOfRaceDeceleration = 100;

    #endregion

    #region Animation

    public float maxBankAngle = 60f;
    public float bankDamp = .1f;

    public float wheelRadius = 0.3f;

    public InputSmoother accelerationInput;
    public InputSmoother brakeInput;
    #endregion

    #region floor vertical tuning
    [Header("Floor Vertical Tuning: 0.01=fly 1=stick to ground")]
    public float verticalAdjustDamp = .5f;
    [Header("Floor Rotation Tuning: 0.01=smoother 1=sharp rotations")]
    public float rotationAdjustDamp = .1f;
    public float floorPenetrationVerticalLimit = .1f;
    [Header("Move 3D Model on X to avoid floor collision when banking")]
    public float bankingModelAdaptation = .25f;
     #endregion

    #region Evaluation
    public AnimationCurve BrakeSettings;
    public AnimationCurve MaxRotationSpeed;
    [HideInInspector]
    public AnimationCurve rotationRadiusToSpeed;


    /// <summary>
    /// Fills the curve with 11 evenly spaced speeds from 0 to MaxPossibleSpeed, plus a leading
    /// (0,0) key. Each speed is turned from km/h to m/s (divided by 3.6), and both it and the
    /// maximum turn angle are scaled to one 0.02 s step before the turning radius is computed. Keys
    /// map radius to speed, so the curve answers "how fast can a turn of this radius be taken".
    /// </summary>
    [ContextMenu("EvaluateRotationRadiusToSpeed")]
    public void EvaluateRotationRadiusToSpeed()
    {
        rotationRadiusToSpeed = new AnimationCurve();
        const int sampleCount = 10;
        Vector2 speedRange = new Vector2(0f, 1);
        rotationRadiusToSpeed.AddKey(new Keyframe(0, 0f));
        for (int i = 0; i <= sampleCount; i++)
        {
            float speed = Mathf.Lerp(speedRange.x, speedRange.y, i * 1f / sampleCount) * MaxPossibleSpeed;
            float radius = MathUtils.ComputeRotationRadius(speed / 3.6f * 0.02f, GetMaxRotationAngleAtSpeed(speed, 0) * 0.02f);
            Keyframe key = new Keyframe(radius, speed);
            rotationRadiusToSpeed.AddKey(key);
        }
        AnimationCurveUtility.ForceLinear(rotationRadiusToSpeed);
    }

    /// <summary>
    /// Returns only what rotationRadiusToSpeed holds. The curve gets its keys when
    /// EvaluateRotationRadiusToSpeed runs.
    /// </summary>
    public float GetSpeedFromRotationRadius(float radius)
    {
        return rotationRadiusToSpeed.Evaluate(radius);
    }

    /// <summary>
    /// The curve value at normalized speed picks a point between bankMin and bankMax. Accelerating
    /// then removes up to accelerationDriftingPercentage of it. Example: bankMin 30, bankMax 60,
    /// curve 0.5 gives 45; full acceleration with .1 gives 40.5, then times handlingMultiplier.
    /// </summary>
    public float GetMaxRotationAngleAtSpeed(float speed, float accelerationDampened)
    {
        return BikeSettings.handlingMultiplier * Mathf.Lerp(bankMin, bankMax, MaxRotationSpeed.Evaluate(speed / MaxPossibleSpeed)) * (1f - accelerationDriftingPercentage * accelerationDampened);
    }

	float _maxPossibleSpeed;
	/// <summary>
	/// Computed on the first read while the cache is zero or negative, then kept. Later edits to
	/// MaxRPM, the ratios or BikeSettings do not change it. Example: 12200 RPM, wheelRadius 0.3
	/// (circumference 1.885 m) and top ratio 10 give about 138 km/h.
	/// </summary>
	public float MaxPossibleSpeed
	{
		get
		{
			if (_maxPossibleSpeed <= 0)
			{
				_maxPossibleSpeed =
MaxRPM_With_Settings / GearSettings[GearSettings.Length - 1].ratio * (wheelRadius * Mathf.PI * 2) * 0.06f;
			}

			return _maxPossibleSpeed;
		}
	}


    /// <summary>
    /// Uses GearUpRPM with no BikeSettings multiplier, unlike MaxPossibleSpeedAtGear, which uses
    /// MaxRPM_With_Settings.
    /// </summary>
    public float SpeedAtGearBeforeGearUp(int gearIndex)
    {
		if (gearIndex >= GearSettings.Length)
		{
			Debug.Log("oops" + gearIndex + " " + GearSettings.Length + " " + GearUpRPM);
        }
        return GearUpRPM / GearSettings[gearIndex].ratio * (wheelRadius * Mathf.PI * 2) * 0.06f;
    }

    public float MaxPossibleSpeedAtGear(int gearIndex)
    {
        return MaxRPM_With_Settings / GearSettings[gearIndex].ratio * (wheelRadius * Mathf.PI * 2) * 0.06f;
    }

    /// <summary>
    /// Scales brakePower by the curve at normalized wheel speed, the bike's brake multiplier and
    /// the input. A brake input of 0 gives 0.
    /// </summary>
    public float Brake(float wheelSpeed, float brakeInput)
    {
        return BrakeSettings.Evaluate(wheelSpeed / MaxPossibleSpeed) * brakePower * BikeSettings.brakePowerMultiplier * brakeInput;
    }

    #endregion

    /// <summary>
    /// Blends only the fields listed between a and b, and leaves the others as they are. Mathf.Lerp
    /// clamps p to 0..1, so p 0 copies a's values and p 1 copies b's.
    /// </summary>
    public void Lerp(GearSettingsData a, GearSettingsData b, float p)
    {
        MaxRPM = Mathf.Lerp(a.MaxRPM, b.MaxRPM, p);
        GearUpRPM = Mathf.Lerp(a.GearUpRPM, b.GearUpRPM, p);
        GearDownRPM = Mathf.Lerp(a.GearDownRPM, b.GearDownRPM, p);
        MaxRPM = Mathf.Lerp(a.MaxRPM, b.MaxRPM, p);
        enginePower = Mathf.Lerp(a.enginePower, b.enginePower, p);
        brakePower = Mathf.Lerp(a.brakePower, b.brakePower, p);
        autoBrake = Mathf.Lerp(a.autoBrake, b.autoBrake, p);
        driftBankThreshHold = Mathf.Lerp(a.driftBankThreshHold, b.driftBankThreshHold, p);
        driftMax = Mathf.Lerp(a.driftMax, b.driftMax, p);
        driftReturnSpeed = Mathf.Lerp(a.driftReturnSpeed, b.driftReturnSpeed, p);
        driftSpeed = Mathf.Lerp(a.driftSpeed, b.driftSpeed, p);
    }
}

[System.Serializable]
public class InputSmoother
{
    public AnimationCurve curve; //from 0 to 1
    public float upTime = 1f;
    public float downTime = .5f;
    public float dampening = .75f; // damping input if input down and we are still loosing input : would be like having macro for toggling
}

/// <summary>
/// Holds the eased progress and the curve output for one input channel. Call Reset before the first
/// Update so that Value starts at the curve's value at 0.
/// </summary>
[System.Serializable]
public class InputSmootherController
{
    public InputSmoother slider;

    float _currentProgress;
    float _currentValue;

    public float Value { get => _currentValue; }

    public void Reset()
    {
        _currentProgress = 0;
        _currentValue = slider.curve.Evaluate(0);
    }

    /// <summary>
    /// Rising, progress takes the smaller of two steps: a Lerp toward the input weighted by
    /// dampening, and a rate cap of deltaTime/upTime. Example: progress 0, input 1, dampening .75
    /// gives .25, but the cap at dt .02 and upTime 1 gives .02, so the result is .02. Falling works
    /// the same way with downTime. Values below .01 snap to 0 so the output can settle at rest.
    /// </summary>
    public float Update(float input)
    {
        if (input > _currentProgress)
		{
			_currentProgress = Mathf.Min(Mathf.Lerp(input, _currentProgress, slider.dampening), _currentProgress + Time.deltaTime / slider.upTime);
		}
        else
		{
			_currentProgress = Mathf.Max(Mathf.Lerp(input, _currentProgress, slider.dampening), _currentProgress - Time.deltaTime / slider.downTime);
			if (_currentProgress < 0.01f)
			{
                _currentProgress = 0;
			}
		}
        _currentValue = slider.curve.Evaluate(_currentProgress);
        return _currentValue;
    }


}
