// Stand-in for UnityEngine.Profiling.Profiler (Unity engine), written for this project: plain, the
// samples are counted, not timed; the memory figures come from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        [ThreadStatic] private static int t_Depth;

        public static bool supported { get { return true; } }

        public static bool enabled { get; set; }

        public static string logFile { get; set; } = "";

        public static bool enableBinaryLog { get; set; }

        public static bool enableAllocationCallstacks { get; set; }

        public static int maxUsedMemory { get; set; } = 512 * 1024 * 1024;

        public static void BeginSample(string name) { t_Depth++; }

        public static void BeginSample(string name, Object targetObject) { t_Depth++; }

        public static void EndSample()
        {
            if (t_Depth > 0) t_Depth--;
        }

        public static void BeginThreadProfiling(string threadGroupName, string threadName) { }

        public static void EndThreadProfiling() { }

        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }

        public static long GetTotalReservedMemoryLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }

        public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0L, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong()); }

        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }

        public static long GetMonoHeapSizeLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }

        public static long GetAllocatedMemoryForGraphicsDriver() { return 0L; }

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
