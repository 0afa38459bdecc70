// Stand-in for UnityEngine.SystemInfo (Unity engine), written for this project: plain values about
// this machine; the device id is the same on every run on one machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        private static string s_DeviceId;

        public static int graphicsMemorySize { get { return 4096; } }

        public static string graphicsDeviceName { get { return "Stand-in Graphics Device"; } }

        public static string graphicsDeviceVendor { get { return "Stand-in"; } }

        public static string graphicsDeviceVersion { get { return "Stand-in 1.0"; } }

        public static int graphicsShaderLevel { get { return 50; } }

        public static bool supportsInstancing { get { return true; } }

        public static int maxTextureSize { get { return 16384; } }

        public static string deviceModel { get { return "PC"; } }

        public static string deviceName { get { return Environment.MachineName; } }

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string operatingSystem { get { return Environment.OSVersion.VersionString + " " + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"); } }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static string processorType { get { return "Stand-in CPU"; } }

        public static int processorFrequency { get { return 3000; } }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            get
            {
                long bytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                return bytes > 0 ? (int)(bytes / (1024 * 1024)) : 16384;
            }
        }

        /// <summary>A hash of the machine's id (or its name): the same on every run on one machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId == null)
                {
                    string source = Environment.MachineName;
                    try
                    {
                        if (File.Exists("/etc/machine-id")) source = File.ReadAllText("/etc/machine-id").Trim() + source;
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(source));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    s_DeviceId = sb.ToString();
                }
                return s_DeviceId;
            }
        }
    }
}
