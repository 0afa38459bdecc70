using System;
using System.Runtime.InteropServices;

namespace dbox
{
    /// <summary>
    /// Encapsulates structure definitions that represent Dbox data.
    /// </summary>
    public class DboxStructs
    {
        /// <summary>
        /// Encapsulates an explosion that has occurred.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ExplosionInfo
        {
            // the distance, in meters, that the explosion occurred from the player
            public float Distance;
            // the orientation, in radians, in which the explosion occurred within the X/Z plane, 0 is in front of the player
            public float OrientationRad;
        }

        /// <summary>
        /// Encapsulates data about a ground vehicle, such as the engine RPM, min, and max.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GroundConfig
        {
            // the maximum rpm the engine can be 
            public int EngineMaxRPM;
            // the minimum rpm the engine can be
            public int EngineIdleRPM;
        }

        /// <summary>
        /// Encapsulates dynamic ground vehicle data, such as velocity and orientation
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GroundTelemetry
        {
            // the current acceleration of the vehicle, X/Y/Z
            public XyzFloat Acceleration;
            // the current velocity of the vehicle, X/Y/Z
            public XyzFloat Velocity;
            // the current RPM of the engine
            public Int32 EngineRpm;
            // the current pitch of the vehicle, in radians, within the Z axis
            public float PitchRad;
            // the current roll of the vehicle, in radians, within the X axis
            public float RollRad;
            // the current yaw of the vehicle, in radians, within the Y axis
            public float YawRad;
            // the current angular velocity of the vehicle, in radians, X/Y/Z
            public XyzFloat AngularVelocity;
            // the current transmission (gear) of the vehicle, 0 == neutral, 1 == first gear, etc
            public Int32 TransmissionGear;
            // what the vehicle is driving on, 0=rock, 1=sand, 2=dust, 3=snow
            public Int32 Surface;
        }

        /// <summary>
        /// Encapsulates 4 float values, e.g. speed of the front right, front left, back right, back left wheels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct QuadFloat
        {
            /// <summary>
            /// Sequential layout fixes field order and size for marshaling. Order is FR, FL, BR,
            /// BL, so 16 bytes with FR first. Reordering or retyping changes the binary layout.
            /// </summary>
            public float FR;
            public float FL;
            public float BR;
            public float BL;
        }

        /// <summary>
        /// Encapsulates 4 integer values, e.g. RPM of the front right, front left, back right, back left wheels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct QuadInt
        {
            /// <summary>
            /// Same order as QuadFloat, four Int32 values, 16 bytes.
            /// </summary>
            public Int32 FR;
            public Int32 FL;
            public Int32 BR;
            public Int32 BL;
        }

        /// <summary>
        /// Encapsulates 3 float values, e.g. acceleration X, Y, and Z.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XyzFloat
        {
            /// <summary>
            /// 12 bytes, X then Y then Z. GroundTelemetry embeds three of these with six 4-byte
            /// fields, 60 bytes in all with no padding.
            /// </summary>
            public float X;
            public float Y;
            public float Z;
        }
        
    }
}
