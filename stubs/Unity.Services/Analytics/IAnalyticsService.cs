// Stand-in for Unity.Services.Analytics.IAnalyticsService (Unity Gaming Services, Analytics),
// written for this project.
using System.Collections.Generic;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();
        void StopDataCollection();
        void RecordEvent(Event e);
        void RecordEvent(string eventName);
        void CustomData(string eventName, IDictionary<string, object> eventParams);
        void Flush();
    }
}
