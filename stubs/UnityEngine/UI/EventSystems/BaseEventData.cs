// Stand-in for UnityEngine.EventSystems.AbstractEventData and BaseEventData (Unity UI package),
// written for this project: the data an event carries.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        private bool m_Used;

        public virtual void Reset() { m_Used = false; }

        internal bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        internal BaseEventData(EventSystem eventSystem) { }
    }
}
