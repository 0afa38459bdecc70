// Stand-in for UnityEngine.XR.InputFeatureUsage<T> (Unity engine), written for this project: a named
// feature of a device (a button, an axis, a pose) read with InputDevice.TryGetFeatureValue.
using System;

namespace UnityEngine.XR
{
    public struct InputFeatureUsage<T> : IEquatable<InputFeatureUsage<T>>
    {
        internal string name { get; set; }

        internal InputFeatureUsage(string usageName)
        {
            name = usageName;
        }

        public bool Equals(InputFeatureUsage<T> other) { return name == other.name; }

        public override bool Equals(object obj) { return obj is InputFeatureUsage<T> && Equals((InputFeatureUsage<T>)obj); }

        public override int GetHashCode() { return name == null ? 0 : name.GetHashCode(); }
    }
}
