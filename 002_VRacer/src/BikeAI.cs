/*
 * Drives an AI bike by computing steering and throttle on each Process call and serving them
 * through the external hardware input interface the bike reads. Process samples the ideal line
 * through the opponent helper, blends three heading measures into steering and sets throttle from
 * the gap between target and current speed. It then overrides throttle for slow sections, a
 * blocking opponent ahead or the cheat brake.
 */
using UnityEngine;
using Meltetor;
using VRacer;
using VRacer.DataModel;

[System.Serializable]
public class BikeAI : BikeAIBase, IExternalHardwareInput
{
    public bool cheatBrake = false;

    [SerializeField]
    protected Vector2 _input;
    protected bool validHeading = true;

    public override void Process()
    {
        // Registers this AI as the bike's input source the first time Process runs.
        if( _opponent.bike.externalHardwareInput == null )
        {
            _opponent.bike.externalHardwareInput = this;
        }

        SelectLane();
        _bikeFx.UpdateEngineSoundVolume(_opponent.bike.Gears.CurrentSpeed / 100f);
        validHeading = _opponent.GetAIHelper(_sampleProgress, settings.offsetForward, out float lastSampleProgress, _nearest, _nearestWithOffset, apex);
        _sampleProgress = lastSampleProgress;

        if ( !validHeading )
        {
            _input.x = 0; 
            return;
        }

        Vector3 heading = Vector3.zero;
        // Each component is the dot of the bike's right axis with a direction, positive when that
        // direction points to the bike's right.
        heading.x = Vector3.Dot(_opponent.bike.transform.right, _nearest.Forward);
        heading.y = Vector3.Dot(_opponent.bike.transform.right, _nearestWithOffset.Forward);
        heading.z = Vector3.Dot(_opponent.bike.transform.right, (_nearestWithOffset.Position - _opponent.bike.transform.position).normalized);
        var dot = Vector3.Dot(heading, settings.headingBlender) * ( _bikeFloor.nearOrOnBorder ? 2 : 1 );

        // With headingAdjustment 5 and a blended dot of 0.1, steering is 0.5; near the border the
        // dot doubles and steering reaches 1.
        _input.x = Mathf.Clamp(settings.headingAdjustment * dot, -1, 1);
        _gears.aiTransmission = _aiSpeedFactor;

        // Target throttle is speedAdjustment times the speed deficit, clamped to 0..1, so 0.1 ×
        // (120 − 110) gives full throttle; the lerp then keeps leaningDamp of the previous value.
        _input.y = Mathf.Lerp(Mathf.Clamp01(settings.speedAdjustment * (_aiSpeedFactor * _nearest.speed - _opponent.bike.Gears.CurrentSpeedWithoutTurbo)), _input.y, settings.leaningDamp);

        if (_nearestWithOffset.speed < 50)
        {
            _input.y = 1;
        }
        else if (_opponent.rankInRace > 1)
        {
            Opponent opponent = OpponentManager.Instance.GetOpponentInFront(_opponent.rankInRace);
            Vector3 v = _opponent.bike.transform.InverseTransformPoint(opponent.bike.transform.position);

            // Lifts throttle only when the bike ahead sits inside the forward sensor window, is
            // past second gear, and this bike is faster than 95% of its speed.
            if (v.z > settings.sensorRange.x && v.z < settings.sensorRange.y && opponent.bike.Gears.CurrentGear > 2 && opponent.bike.Gears.CurrentSpeed * 0.95f < _opponent.bike.Gears.CurrentSpeed)
            {
                v.z = 0;
                if (Mathf.Abs(v.x) < settings.sensorRadius)
                {
                    _input.y = 0;
                }
            }
        }

        // Cheat brake snaps current speed down to the target speed and requests full reverse
        // input.
        if (cheatBrake && _aiSpeedFactor * _nearest.speed < _opponent.bike.Gears.CurrentSpeed)
        {
            _opponent.bike.Gears.CurrentSpeed = _aiSpeedFactor * _nearest.speed;
            _input.y = -1;
        }
    }

    public Vector2 GetInput( ControlMode controlMode )
    {
        if (!validHeading)
        {
            // Without a valid heading the bike goes straight at half throttle.
            return new Vector2(0, 0.5f);
        }
        return _input;
    }

    public float PressAccelerateTime 
    {
        get
        {
            return 0;
        }
    }
}
