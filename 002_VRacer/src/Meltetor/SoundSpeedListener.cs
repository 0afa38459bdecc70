/*
 * Adds this object's FMOD event emitter to the main bike engine sound's speed listeners while
 * enabled, and removes it on disable. `RequireComponent` guarantees the emitter exists.
 */
using Meltetor;
using FMODUnity;
using UnityEngine;

namespace Meltetor
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class SoundSpeedListener : JMonoBehaviour
    {
        void OnEnable()
        {
            // If the main bike or its engine sound is missing when this is enabled, the emitter is
            // not registered and is not added later.
            if(Globals.Exists && Globals.MainBike != null && Globals.MainBike.EngineSound != null)
                Globals.MainBike.EngineSound.speedListeners.Add(GetComponent<StudioEventEmitter>());
        }

        void OnDisable()
        {
            if(Globals.Exists && Globals.MainBike != null && Globals.MainBike.EngineSound != null)
                Globals.MainBike.EngineSound.speedListeners.Remove(GetComponent<StudioEventEmitter>());
        }

    }
}
