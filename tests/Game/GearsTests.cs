/*
 * Tests Gears. A Rider component calls UpdateSpeed on every fixed step, and the tests check gear
 * shifts at full and zero throttle, ground transmission, turbo, timed deceleration and DropSpeed.
 * The constructor places a six-gear settings box in the globals and lets Gears take it through
 * SetGearSettings, which works on its own copy.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GearsTests : GameTest
{
    /// <summary>What BikeEngine does each fixed step: hands the rider's input to the gear box.</summary>
    class Rider : MonoBehaviour
    {
        public Gears gears;
        public float input = 1f;
        /// <summary>
        /// Calls UpdateSpeed on every fixed step with the current throttle.
        /// </summary>
        void FixedUpdate() { gears.UpdateSpeed(input); }
    }

    readonly Gears _gears;
    readonly Rider _rider;

    /// <summary>A 250cc box of six gears (top speed about 345 km/h), taken from the build settings as a race does.</summary>
    public GearsTests()
    {
        GearSettingsData box = ScriptableObject.CreateInstance<GearSettingsData>();
        float[] ratios = { 12, 9, 7, 5.5f, 4.5f, 4 };
        for (int i = 0; i < 6; i++) box.GearSettings[i] = new GearData { ratio = ratios[i] };
        MakeGlobals(ServerType.Local, s => s.gearSettingsProduction = new[] { box });
        _gears = Make<Gears>("bike");
        _gears.SetGearSettings();
        // Gears holds a different instance from the box, so changes to one do not reach the other.
        Assert.NotSame(box, _gears.gearSettings);
        _rider = Make<Rider>("rider", r => r.gears = _gears);
    }

    float Top => _gears.gearSettings.MaxPossibleSpeed;

    [Fact]
    public void FullThrottleShiftsUpGearByGearToTopSpeedAndBrakingShiftsBackDown()
    {
        List<(int gear, float speed)> ups = new List<(int, float)>();
        // Records the new gear and the speed at each shift up.
        _gears.OnGearUp += () => ups.Add((_gears.CurrentGear, _gears.CurrentSpeed));
        int downs = 0;
        _gears.OnGearDown += () => downs++;

        EngineHost.RunSeconds(40);
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, ups.ConvertAll(u => u.gear));
        for (int i = 0; i < ups.Count; i++)
        {
            float shiftSpeed = _gears.gearSettings.SpeedAtGearBeforeGearUp(i);
            // Each shift up happens within 2 above the shift speed of the gear being left.
            Assert.InRange(ups[i].speed, shiftSpeed, shiftSpeed + 2f);
        }
        // After 40 s at full throttle the speed is within 5% of the top and the RPM stays at or
        // below its maximum.
        Assert.InRange(_gears.CurrentSpeed, 0.95f * Top, Top + 0.01f);
        Assert.True(_gears.EngineRPM <= _gears.gearSettings.MaxRPM);

        _rider.input = 0f;
        EngineHost.RunSeconds(60);
        Assert.Equal(0f, _gears.CurrentSpeed);
        Assert.Equal(1, _gears.CurrentGear);
        // At zero throttle the bike stops, back in first gear after five shifts down.
        Assert.Equal(5, downs);
    }

    [Fact]
    public void GroundTurboAndSlowDownsChangeTheSpeedAsTheirSettingsSay()
    {
        _gears.CurrentSpeed = Top;
        for (int i = 0; i < 300; i++)
        {
            _gears.UpdateTransmission(0, true, 0); // on sand
            EngineHost.Frame();
        }
        // Sand sets the transmission to 0.3, and the speed falls to about that fraction of the top
        // speed.
        Assert.Equal(0.3f, _gears.Transmission, 3);
        Assert.InRange(_gears.CurrentSpeed, 0.25f * Top, 0.31f * Top);

        _gears.Turbo(true);
        EngineHost.RunSeconds(1.9f); // of its 2 s
        Assert.True(_gears.CurrentSpeed >= 0.48f * Top, "a turbo brings the bike up to half its top speed");
        // The turbo raises the speed, but CurrentSpeedWithoutTurbo stays at the sand-limited
        // value.
        Assert.True(_gears.CurrentSpeedWithoutTurbo <= 0.31f * Top);

        float? reached = null;
        _gears.Decelerate(1f, 20f, () => reached = _gears.CurrentSpeed);
        EngineHost.RunSeconds(0.5f);
        Assert.Null(reached);
        Assert.InRange(_gears.CurrentSpeed, 20f, 0.31f * Top);
        EngineHost.RunSeconds(0.6f);
        // The callback has not run by 0.5 s and has run by 1.1 s, with the speed exactly at the 20
        // target.
        Assert.Equal(20f, reached);

        _gears.CurrentSpeed = 100f;
        _gears.DropSpeed(0.5f, 0);
        // A factor of 0.5 halves the speed: 100 becomes 50.
        Assert.Equal(50f, _gears.CurrentSpeed);
    }
}
