using System;
using dbox;
using UnityEngine;

namespace Telemetry
{
    /// <summary>
    /// Turns the bike's telemetry frame into the D-BOX ground vehicle structures each physics step:
    /// refreshMethod fills the frame, then telemetry and config hold what the motion seat reads. The
    /// D-BOX library that reads them is not in the commit.
    /// </summary>
    public class TelemetryDBoxManager : JMonoSingleton<TelemetryDBoxManager>
    {
        public TelemetryData dataToSend;
        public Action refreshMethod;

        public DboxStructs.GroundConfig config = new DboxStructs.GroundConfig { EngineIdleRPM = 1000, EngineMaxRPM = 12000 };
        public DboxStructs.GroundTelemetry telemetry;

        private void FixedUpdate()
        {
            if (dataToSend == null)
            {
                return;
            }
            refreshMethod?.Invoke();
            telemetry.EngineRpm = dataToSend.rpm;
            telemetry.TransmissionGear = dataToSend.gear;
            telemetry.PitchRad = dataToSend.rotation.x * Mathf.Deg2Rad;
            telemetry.YawRad = dataToSend.rotation.y * Mathf.Deg2Rad;
            telemetry.RollRad = dataToSend.rotation.z * Mathf.Deg2Rad;
            telemetry.AngularVelocity = Xyz(dataToSend.angularVelocity * Mathf.Deg2Rad);
            telemetry.Acceleration = Xyz(dataToSend.localAcceleration);
            telemetry.Velocity = Xyz(new Vector3(0f, 0f, dataToSend.speed));
            telemetry.Surface = dataToSend.onTrack ? 0 : 1;
            // the frame is shared with the UDP sender, which clears the events once it sent them
            if (!TelemetryManager.Exists || !TelemetryManager.Instance.enabled)
            {
                dataToSend.ClearEvents();
            }
        }

        private static DboxStructs.XyzFloat Xyz(Vector3 v)
        {
            return new DboxStructs.XyzFloat { X = v.x, Y = v.y, Z = v.z };
        }
    }
}
