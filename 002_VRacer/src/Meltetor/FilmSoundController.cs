/*
 * Switches replay audio on and off for the director. While enabled, the listener on Globals.Camera
 * is turned off and a StudioListener added to the CinemachineBrain's object listens instead, music
 * starts, and sound effects play only at normal replay speed.
 */
using Cinemachine;
using FMODUnity;
using UnityEngine;

namespace Meltetor
{
    public class FilmSoundController : JMonoBehaviour
    {
        private IRaceReplayManager _replay;
        private IMusicManager _music;
        private CinemachineBrain _brain;
        private StudioListener _listener;

        private bool _enableSound;

        public bool EnableSound
        {
            get { return _enableSound; }
            set
            {
                if (_enableSound != value)
                {
                    _enableSound = value;
                    // handle allow the camera to control the sound listener
                    Globals.Camera.GetComponent<StudioListener>().enabled = !_enableSound;
                    // The brain is looked up and given its own StudioListener only while none has
                    // been found yet, so later toggles reuse it.
                    if (_brain == null)
                    {
                        _brain = FindObjectOfType<CinemachineBrain>();
                        if (_brain != null)
                        {
                            _listener = _brain.gameObject.AddComponent<StudioListener>();
                        }
                    }

                    if (_listener != null)
                        _listener.enabled = _enableSound;

                    if (_enableSound)
                    {
                        _music.PlayMusic();
                    }
                }
            }
        }

        private void Awake()
        {
            _replay = JServices.Get<IRaceReplayManager>();
            _music = JServices.Get<IMusicManager>();
        }

        void Update()
        {
            if (_enableSound)
            {
                // Effects fade to full at exactly 1x and to silence at any other speed, including
                // pause.
                _music.SFXVolumeFade = _replay.Speed == 1 ? 1 : 0;
            }
        }

        private void OnDisable()
        {
            // Disabling always turns sound off, which hands listening back to the camera.
            EnableSound = false;
        }

        [ContextMenu("Toggle")]
        private void ToggleSound()
        {
            EnableSound = !EnableSound;
        }
    }
}
