// Stand-in for UnityEngine.Scripting (Unity engine), written for this project: the PreserveAttribute
// (nothing is stripped here) and GarbageCollector's mode, which only holds its value.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode
        {
            Disabled,
            Enabled,
            Manual
        }

        public static Mode GCMode { get; set; } = Mode.Enabled;
    }
}
