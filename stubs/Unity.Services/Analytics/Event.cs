// Stand-in for Unity.Services.Analytics.Event (Unity Gaming Services, Analytics), written for this
// project: a custom event, its name and parameters; plain, nothing is sent.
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

        public string Name { get; }

        internal IReadOnlyDictionary<string, object> Parameters { get { return m_Parameters; } }

        protected void SetParameter(string name, string value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, int value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, long value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, float value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, double value) { m_Parameters[name] = value; }

        protected void SetParameter(string name, bool value) { m_Parameters[name] = value; }

        public void Reset() { m_Parameters.Clear(); }
    }
}
