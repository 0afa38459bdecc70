// Stand-in for UnityEngine.XR.InputDevice (Unity engine), written for this project: a handle to one of
// the simulated devices (see XRState); it reads the feature values and pose the host fed, and records
// the haptic impulses sent to it in EngineHost.XRHapticImpulses.
using System;

namespace UnityEngine.XR
{
    public struct InputDevice : IEquatable<InputDevice>
    {
        private readonly ulong m_DeviceId;

        internal InputDevice(ulong deviceId) { m_DeviceId = deviceId; }

        private XRDeviceRecord Record { get { return m_DeviceId == 0 ? null : XRState.Find(m_DeviceId); } }

        public bool isValid { get { return Record != null; } }

        public string name
        {
            get
            {
                XRDeviceRecord d = Record;
                return d == null ? null : d.name;
            }
        }

        public string manufacturer { get { return isValid ? "Oculus" : null; } }

        public InputDeviceCharacteristics characteristics
        {
            get
            {
                XRDeviceRecord d = Record;
                return d == null ? InputDeviceCharacteristics.None : d.characteristics;
            }
        }

        public InputDeviceRole role
        {
            get
            {
                XRDeviceRecord d = Record;
                return d == null ? InputDeviceRole.Unknown : d.role;
            }
        }

        // ---- feature values ----

        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { return TryGet(usage.name, out value); }

        public bool TryGetFeatureValue(InputFeatureUsage<uint> usage, out uint value) { return TryGet(usage.name, out value); }

        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { return TryGet(usage.name, out value); }

        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { return TryGet(usage.name, out value); }

        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { return TryGet(usage.name, out value); }

        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value)
        {
            if (TryGet(usage.name, out value)) return true;
            value = Quaternion.identity;
            return false;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<InputTrackingState> usage, out InputTrackingState value) { return TryGet(usage.name, out value); }

        /// <summary>A value the host fed with EngineHost.SetXRFeature, else the pose features from the
        /// node's pose; false for anything else.</summary>
        private bool TryGet<T>(string usageName, out T value)
        {
            value = default(T);
            XRDeviceRecord d = Record;
            if (d == null || usageName == null) return false;
            object fed;
            if (d.features.TryGetValue(usageName, out fed)) return Convert(fed, out value);
            XRNodePose pose = XRState.Pose(d.node);
            switch (usageName.ToLowerInvariant())
            {
                case "deviceposition":
                    return pose.tracked && Convert(InputTracking.GetLocalPosition(d.node), out value);
                case "devicerotation":
                    return pose.tracked && Convert(pose.rotation, out value);
                case "istracked":
                    return Convert(pose.tracked, out value);
                case "trackingstate":
                    return Convert(pose.tracked ? InputTrackingState.Position | InputTrackingState.Rotation : InputTrackingState.None, out value);
            }
            return false;
        }

        private static bool Convert<T>(object fed, out T value)
        {
            value = default(T);
            if (fed is T)
            {
                value = (T)fed;
                return true;
            }
            if (fed is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
            {
                try
                {
                    value = (T)System.Convert.ChangeType(fed, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        // ---- haptics ----

        public bool TryGetHapticCapabilities(out HapticCapabilities capabilities)
        {
            capabilities = default(HapticCapabilities);
            XRDeviceRecord d = Record;
            if (d == null || !d.haptics) return false;
            capabilities.numChannels = 1;
            capabilities.supportsImpulse = true;
            return true;
        }

        /// <summary>Recorded in EngineHost.XRHapticImpulses; amplitude is clamped to 0..1.</summary>
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f)
        {
            XRDeviceRecord d = Record;
            if (d == null || !d.haptics || channel != 0) return false;
            XRState.HapticImpulses.Add(new EngineHost.XRHapticImpulse
            {
                node = d.node,
                channel = channel,
                amplitude = Mathf.Clamp01(amplitude),
                duration = duration
            });
            return true;
        }

        public void StopHaptics()
        {
        }

        // ---- equality ----

        public bool Equals(InputDevice other) { return m_DeviceId == other.m_DeviceId; }

        public override bool Equals(object obj) { return obj is InputDevice && Equals((InputDevice)obj); }

        public override int GetHashCode() { return m_DeviceId.GetHashCode(); }

        public static bool operator ==(InputDevice a, InputDevice b) { return a.Equals(b); }

        public static bool operator !=(InputDevice a, InputDevice b) { return !a.Equals(b); }
    }
}
