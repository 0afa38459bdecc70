// Stand-in for FMODUnity.EventHandler (FMOD for Unity), written for this project: turns the engine
// messages (start, destroy, enable, disable, trigger enter and exit) into emitter game events.
using UnityEngine;

namespace FMODUnity
{
    public abstract class EventHandler : MonoBehaviour
    {
        public string CollisionTag = "";

        protected virtual void Start()
        {
            HandleGameEvent(EmitterGameEvent.ObjectStart);
        }

        protected virtual void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
        }

        protected virtual void OnEnable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectEnable);
        }

        protected virtual void OnDisable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDisable);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (string.IsNullOrEmpty(CollisionTag) || other.CompareTag(CollisionTag)) HandleGameEvent(EmitterGameEvent.TriggerEnter);
        }

        private void OnTriggerExit(Collider other)
        {
            if (string.IsNullOrEmpty(CollisionTag) || other.CompareTag(CollisionTag)) HandleGameEvent(EmitterGameEvent.TriggerExit);
        }

        protected abstract void HandleGameEvent(EmitterGameEvent gameEvent);
    }
}
