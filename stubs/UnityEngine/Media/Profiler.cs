// Stand-in for UnityEngine.Profiling.Profiler (Unity engine), written for this project: plain,
// holds its settings; an object's memory size is an estimate.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        public static string logFile { get; set; } = "";

        public static bool enableBinaryLog { get; set; }

        /// <summary>An estimate for textures (4 bytes a pixel, a third more with mipmaps); a small fixed size for other objects.</summary>
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            Texture t = o as Texture;
            if (t != null)
            {
                long bytes = (long)t.width * t.height * 4;
                return t.mipmapCount > 1 ? bytes * 4 / 3 : bytes;
            }
            return o == null ? 0L : 256L;
        }
    }
}
