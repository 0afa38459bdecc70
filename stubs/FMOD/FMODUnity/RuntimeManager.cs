// Stand-in for FMODUnity.RuntimeManager (FMOD for Unity), written for this project: plain, nothing
// is heard. There are no bank files: every bank counts as loaded and every "event:/" path (or GUID)
// names an event; buses ("bus:/...") and VCAs ("vca:/...") keep their volumes (FMOD.Studio.Bus).
using UnityEngine;
using FMOD.Studio;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static bool IsInitialized { get { return true; } }

        public static bool HaveAllBanksLoaded { get { return true; } }

        public static bool HasBankLoaded(string loadedBank) { return true; }

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
        }

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            if (eventReference.IsNull) throw new EventNotFoundException(eventReference.ToString());
            return new EventInstance(eventReference.ToString());
        }

        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            return new EventInstance(path);
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3())
        {
            try
            {
                PlayOneShot(CreateInstance(eventReference), position);
            }
            catch (EventNotFoundException)
            {
                Debug.LogWarning("[FMOD] Event not found: " + eventReference);
            }
        }

        public static void PlayOneShot(string path, Vector3 position = new Vector3())
        {
            try
            {
                PlayOneShot(CreateInstance(path), position);
            }
            catch (EventNotFoundException)
            {
                Debug.LogWarning("[FMOD] Event not found: " + path);
            }
        }

        private static void PlayOneShot(EventInstance instance, Vector3 position)
        {
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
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

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            try
            {
                PlayOneShotAttached(CreateInstance(path), gameObject);
            }
            catch (EventNotFoundException)
            {
                Debug.LogWarning("[FMOD] Event not found: " + path);
            }
        }

        private static void PlayOneShotAttached(EventInstance instance, GameObject gameObject)
        {
            AttachInstanceToGameObject(instance, gameObject.transform);
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            if (!instance.isValid()) return;
            instance.m_Data.attachedTo = transform;
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            AttachInstanceToGameObject(instance, transform);
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            if (instance.isValid()) instance.m_Data.attachedTo = null;
        }

        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("bus:/")) throw new BusNotFoundException(path);
            return new Bus(MixerStrip.Get(path));
        }

        public static VCA GetVCA(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("vca:/")) throw new VCANotFoundException(path);
            return new VCA(MixerStrip.Get(path));
        }
    }
}
