// Stand-in for UnityEngine.XR.InputDevice (Unity engine), written for this project: a handle to one of
// the simulated devices (see XRState); it reports no feature values, and records the haptic impulses
// sent to it in EngineHost.XRHapticImpulses.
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

        public InputDeviceCharacteristics characteristics
        {
            get
            {
                XRDeviceRecord d = Record;
                return d == null ? InputDeviceCharacteristics.None : d.characteristics;
            }
        }

        // ---- feature values ----

        /// <summary>No feature values are fed to the simulated devices: false.</summary>
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            value = false;
            return false;
        }

        // ---- haptics ----

        public bool TryGetHapticCapabilities(out HapticCapabilities capabilities)
        {
            capabilities = default(HapticCapabilities);
            XRDeviceRecord d = Record;
            if (d == null || !d.haptics) return false;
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
                amplitude = Mathf.Clamp01(amplitude),
                duration = duration
            });
            return true;
        }

        // ---- equality ----

        public bool Equals(InputDevice other) { return m_DeviceId == other.m_DeviceId; }

        public override bool Equals(object obj) { return obj is InputDevice && Equals((InputDevice)obj); }

        public override int GetHashCode() { return m_DeviceId.GetHashCode(); }
    }
}
