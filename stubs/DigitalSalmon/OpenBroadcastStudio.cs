// Stand-in for DigitalSalmon.OpenBroadcastStudio (Digital Salmon's OBS integration), written for this
// project: nothing is recorded; a recording's start (its collection and scene) and stop are logged.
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

        public static void StartRecording(ObsConfigInfo config)
        {
            UnityEngine.Debug.Log("OBS: recording " + config.CollectionName + "/" + config.SceneName);
        }

        public static void Stop()
        {
            UnityEngine.Debug.Log("OBS: recording stopped");
        }
    }
}
