// The host's part of the UnityEvent stand-in, written for this project and called only by start/
// and the tests: the persistent calls a scene file would hold (e.g. a button's On Click list).
using UnityEngine.Events;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Adds a persistent call of target's method, given the event's own arguments.</summary>
        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName)
        {
            unityEvent.AddPersistent(target, methodName);
        }

        /// <summary>Adds a persistent call of target's method with a bool argument set in the scene.</summary>
        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName, bool argument)
        {
            unityEvent.AddPersistent(target, methodName, argument);
        }

        /// <summary>Adds a persistent call of target's method with an int argument set in the scene.</summary>
        public static void AddPersistentListener(UnityEventBase unityEvent, Object target, string methodName, int argument)
        {
            unityEvent.AddPersistent(target, methodName, argument);
        }
    }
}
