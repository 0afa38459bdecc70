/*
 * Registers itself as the IMusicManager service from Awake until OnDestroy and does nothing when
 * asked to fade, stop or play; SFXVolumeFade only stores a value, starting at 1.
 */
using UnityEngine;

namespace Meltetor
{
    public class DummyMusicManager : JMonoBehaviour, IService, IMusicManager
    {
        public float SFXVolumeFade { get; set; } = 1;

        private void Awake()
        {
            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<IMusicManager>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IMusicManager>(this);
        }

        public void FadeSFX(bool state)
        {
        }

        public void StopMusic()
        {
        }

        public void PlayMusic()
        {
        }
    }
}
