// Stand-in for Unity.Services.Analytics.Event (Unity Gaming Services, Analytics), written for this
// project: a custom event, its name and parameters, which the service stand-in records.
using System.Collections.Generic;

namespace Unity.Services.Analytics
{
    public abstract class Event
    {
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

        protected Event(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal Dictionary<string, object> Parameters { get { return m_Parameters; } }

        protected void SetParameter(string name, string value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, int value) { m_Parameters[name] = value; }
    }
}
