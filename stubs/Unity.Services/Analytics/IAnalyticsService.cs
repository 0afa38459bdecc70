// Stand-in for Unity.Services.Analytics.IAnalyticsService (Unity Gaming Services, Analytics),
// written for this project.
namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();
        void RecordEvent(Event e);
        void RecordEvent(string eventName);
    }
}
