// Stand-in for Unity.Services.Analytics.AnalyticsService (Unity Gaming Services, Analytics), written
// for this project: plain, records nothing and sends nothing.
namespace Unity.Services.Analytics
{
    public static class AnalyticsService
    {
        private static readonly PlainAnalytics s_Instance = new PlainAnalytics();

        public static IAnalyticsService Instance { get { return s_Instance; } }

        private sealed class PlainAnalytics : IAnalyticsService
        {
            public void StartDataCollection() { }

            public void RecordEvent(Event e) { }

            public void RecordEvent(string eventName) { }
        }
    }
}
