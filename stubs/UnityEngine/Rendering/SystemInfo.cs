// Stand-in for UnityEngine.SystemInfo (Unity engine), written for this project: plain values about
// this machine.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int graphicsMemorySize { get { return 4096; } }
    }
}
