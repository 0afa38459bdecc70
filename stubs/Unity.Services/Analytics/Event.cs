// Stand-in for Unity.Services.Analytics.Event (Unity Gaming Services, Analytics), written for this
// project: a custom event and its parameters; plain, nothing is sent.
using System.Collections.Generic;

namespace Unity.Services.Analytics
{
    public abstract class Event
    {
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        protected Event(string name)
        {
        }

        protected void SetParameter(string name, string value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, int value) { m_Parameters[name] = value; }
    }
}
