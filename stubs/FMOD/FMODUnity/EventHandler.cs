// Stand-in for FMODUnity.EventHandler (FMOD for Unity), written for this project: turns the engine
// messages (enable, disable) into emitter game events.
using UnityEngine;

namespace FMODUnity
{
    public abstract class EventHandler : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectEnable);
        }

        protected virtual void OnDisable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDisable);
        }

        protected abstract void HandleGameEvent(EmitterGameEvent gameEvent);
    }
}
