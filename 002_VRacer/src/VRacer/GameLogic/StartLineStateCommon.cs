/*
 * Ensures a bike and camera are set up at the start line only when this controller matches the
 * current single- or multiplayer game type, and otherwise switches its own GameObject off. On
 * enable it resets the main bike's progress and positions the view. It adds the start-line UI and
 * turns on the bike's Calibration only when the "training" state machine is in state "none". It
 * then fades in from black. `_enabled` records that setup finished, so OnDisable undoes the UI and
 * calibration only in that case.
 */
using Meltetor.StateMachines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.GameLogic
{
    public class StartLineStateCommon : MonoBehaviour
    {
        public bool multiplayer = false;
        public float fadeInTime = 1f;

        public InGamePauseController motoFollower;
        public Transform startLineUi;
        /// <summary>
        /// Clone of the startLineUi prefab, parented to the follower's UI anchor. It stays null
        /// whenever training is active, which is why OnDisable checks it before destroying.
        /// </summary>
        private Transform _startLineUi;
        public LayerMask inGameLayers;
        protected int uiLayerMask;
        /// <summary>
        /// True only between a completed SetupBikeForPlaying and the next OnDisable. It gates both
        /// the intro fade and the teardown.
        /// </summary>
        protected bool _enabled = false;

        protected virtual void OnEnable()
        {
            // Cleared first because SetActive(false) below runs OnDisable straight away. With the
            // flag false, that call tears nothing down.
            _enabled = false;
            // Check if this controller is designed for the requested game type (multi or single player)
            if (multiplayer != (Globals.GameType == GameType.MultiPlayer))
            {
                // Not the right controller! Desactivate us
                gameObject.SetActive(false);
                return;
            }
            // Setup bike and camera for playing
            SetupBikeForPlaying();
            // Setup fadeout
            if (_enabled)
            {
                // Reached only when SetupBikeForPlaying, or an override of it, set _enabled to
                // true.
                StartCoroutine(IntroFade());
            }
        }

        IEnumerator IntroFade()
        {
            // stay in black screen for a few frames
            for (int i = 0; i < 10; ++i)
            {
                // Ten end-of-frame waits keep the screen black before the fade starts.
                yield return Globals.waitForEndOfFrame;
            }
            // then fadein the start line (which is black)
            Fades.FadeIn(fadeInTime, () =>
            {
                // SFX are faded in only once the visual fade-in has completed.
                JServices.Get<IMusicManager>().FadeSFX(true);
            }, false);
        }

        protected virtual void SetupBikeForPlaying()
        {
            uiLayerMask = Globals.Camera.cullingMask;
            Globals.MainBike.progress.Reset();
            Globals.PositionView(false);

            // The UI and calibration are added only when no training state is current, so training
            // sessions skip both.
            if (JMonoSingleton<StateManager>.Instance.GetStateMachine("training").CurrentStateId == "none")
            {
                _startLineUi = Instantiate(startLineUi, motoFollower.uiAnchor);
                Globals.MainBike.GetComponent<Calibration>().enabled = true;
            }
            _enabled = true;
        }

        protected virtual void OnDisable()
        {
            if (_enabled)
            {
                // Looked up again here, so teardown does not depend on the component still
                // existing.
                Calibration cal = Globals.MainBike.GetComponent<Calibration>();
                if (cal)
                {
                    cal.enabled = false;
                }
                if (_startLineUi)
                {
                    Destroy(_startLineUi.gameObject);
                }
            }
            _enabled = false;
        }
    }
}
