// Stand-in for DigitalSalmon.OpenBroadcastStudio (Digital Salmon's OBS integration), written for this
// project: plain; records whether recording was started and with which settings.
using UnityEngine;

namespace DigitalSalmon
{
    public static class OpenBroadcastStudio
    {
        public class ObsConfigInfo
        {
            public bool AllowOpenGl { get; set; }
            public bool AlwaysOnTop { get; set; }
            public string CollectionName { get; set; }
            public string SceneName { get; set; }
            public bool Verbose { get; set; }
            public bool MinimizeToTray { get; set; }
            public bool SkipMultiInstanceWarning { get; set; }
            public bool PortableMode { get; set; }
            public bool UnfilteredLog { get; set; }
        }

        static OpenBroadcastStudio()
        {
            Engine.OnReset += () =>
            {
                IsRecording = false;
                LastConfig = null;
            };
        }

        /// <summary>Between StartRecording and Stop.</summary>
        public static bool IsRecording { get; private set; }

        /// <summary>The settings of the last StartRecording.</summary>
        public static ObsConfigInfo LastConfig { get; private set; }

        public static void StartRecording(ObsConfigInfo config)
        {
            LastConfig = config;
            IsRecording = true;
        }

        public static void Stop()
        {
            IsRecording = false;
        }
    }
}
