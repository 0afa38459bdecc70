// Stand-in for Unity.Services.Analytics.AnalyticsService (Unity Gaming Services, Analytics), written
// for this project: nothing is sent; once data collection is started, each event is recorded as a
// line of JSON (its name and parameters) in "analytics.log" under Application.persistentDataPath,
// as the service would queue it for upload. Events before StartDataCollection are dropped, as the
// service drops them.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity.Services.Analytics
{
    public static class AnalyticsService
    {
        private static readonly RecordingAnalytics s_Instance = new RecordingAnalytics();

        static AnalyticsService()
        {
            Engine.OnReset += () => s_Instance.collecting = false;
        }

        public static IAnalyticsService Instance { get { return s_Instance; } }

        private sealed class RecordingAnalytics : IAnalyticsService
        {
            internal bool collecting;

            public void StartDataCollection() { collecting = true; }

            public void RecordEvent(Event e) { Record(e.Name, e.Parameters); }

            public void RecordEvent(string eventName) { Record(eventName, new Dictionary<string, object>()); }

            private void Record(string name, Dictionary<string, object> parameters)
            {
                if (!collecting) return;
                string line = JsonConvert.SerializeObject(new { name, parameters });
                File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"), line + "\n");
            }
        }
    }
}
