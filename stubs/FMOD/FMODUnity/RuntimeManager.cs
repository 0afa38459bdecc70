// Stand-in for FMODUnity.RuntimeManager (FMOD for Unity), written for this project: plain, nothing
// is heard. There are no bank files: every "event:/" path (or GUID) names an event; buses
// ("bus:/...") keep their volumes (FMOD.Studio.Bus).
using UnityEngine;
using FMOD.Studio;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        internal static EventInstance CreateInstance(EventReference eventReference)
        {
            if (eventReference.IsNull) throw new EventNotFoundException(eventReference.ToString());
            return new EventInstance(eventReference.ToString());
        }

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject)
        {
            try
            {
                PlayOneShotAttached(CreateInstance(eventReference), gameObject);
            }
            catch (EventNotFoundException)
            {
                Debug.LogWarning("[FMOD] Event not found: " + eventReference);
            }
        }

        private static void PlayOneShotAttached(EventInstance instance, GameObject gameObject)
        {
            AttachInstanceToGameObject(instance, gameObject.transform);
            instance.start();
            instance.release();
        }

        internal static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            if (!instance.isValid()) return;
            instance.m_Data.attachedTo = transform;
        }

        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/")) throw new BusNotFoundException(path);
            return new Bus(MixerStrip.Get(path));
        }
    }
}
