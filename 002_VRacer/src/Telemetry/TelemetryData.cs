using System;
using UnityEngine;

namespace Telemetry
{
    /// <summary>
    /// One telemetry frame of the bike for motion hardware. The event flags (engine start and stop,
    /// pickup, turbo, collision) stay set until the frame has been sent, then ClearEvents resets them.
    /// </summary>
    [Serializable]
    public class TelemetryData
    {
        public bool startEngine;
        public bool stopEngine;
        public bool collectPickup;
        public bool turbo;
        public bool collision;
        public float collisionAngle;
        public bool paused;
        public bool onTrack;
        public int gear;
        public int rpm;
        public float speed;
        public float acceleration;
        public Vector3 localAcceleration;
        /// <summary>
        /// Pitch, yaw and roll in degrees, each in -180..180.
        /// </summary>
        public Vector3 rotation;
        /// <summary>
        /// Degrees per second.
        /// </summary>
        public Vector3 angularVelocity;

        public void UpdateRotation(Vector3 eulerAngles, float deltaTime)
        {
            Vector3 r = new Vector3(Mathf.DeltaAngle(0f, eulerAngles.x), Mathf.DeltaAngle(0f, eulerAngles.y), Mathf.DeltaAngle(0f, eulerAngles.z));
            if (deltaTime > 0f)
            {
                angularVelocity = new Vector3(Mathf.DeltaAngle(rotation.x, r.x), Mathf.DeltaAngle(rotation.y, r.y), Mathf.DeltaAngle(rotation.z, r.z)) / deltaTime;
            }
            rotation = r;
        }

        public void UpdateSpeed(float newSpeed, Vector3 bikeLocalAcceleration, float deltaTime)
        {
            if (deltaTime > 0f)
            {
                acceleration = (newSpeed - speed) / deltaTime;
            }
            speed = newSpeed;
            localAcceleration = bikeLocalAcceleration;
        }

        public void ClearEvents()
        {
            startEngine = stopEngine = collectPickup = turbo = collision = false;
        }
    }
}
