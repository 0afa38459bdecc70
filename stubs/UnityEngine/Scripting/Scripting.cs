// Stand-in for UnityEngine.Scripting (Unity engine), written for this project: GarbageCollector's
// mode, which only holds its value.
namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode
        {
            Disabled,
            Enabled
        }

        public static Mode GCMode { get; set; } = Mode.Enabled;
    }
}
