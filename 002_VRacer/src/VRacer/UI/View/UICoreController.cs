/*
 * Singleton for the menu UI that follows the "game" and "ui" state machines. It activates itself
 * when a "game" state id contains "ui" or the player is a multiplayer spectator, and fades out and
 * deactivates otherwise. Planet, track, career and challenge selections live in property
 * controllers, and the track is mirrored into the global game context. Start wraps state-manager
 * cross-fades so the state change happens behind a fade and a cubemap render. Event-system input
 * is off during fades, and the class also gates play behind purchases, handles store and
 * back-button actions and toggles all graphic raycasters at once.
 */
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
    public class UICoreController : JMonoSingleton<UICoreController>, IStateListener
    {
        float _gcTime;
        float _gcCheckTime = 120;
        public UIMainPanelController mainPanel;
        public PropertyController selectedPlanet = new PropertyController();
        public GameObject desk;
        public Transform content;
        public Transform contentUp;
        private RenderToCubemap rc;
        private EventSystem _evt;
        public PropertyController selectedTrack = new PropertyController();
        /// <summary>
        /// Starts at -1; CurrentCareer returns the first career in Globals.CareerList whose uid
        /// equals this value, or null, so CurrentCareerChallenge needs a matching career.
        /// </summary>
        public PropertyController<int> careerId = new PropertyController<int>(-1);
        public PropertyController<int> challengeId = new PropertyController<int>(0);

        public EventSystem Evt => _evt;

        /// <summary>
        /// Raycasters switched off by EnableInteraction(false), remembered so the later call with
        /// true re-enables exactly them.
        /// </summary>
        List<GraphicRaycaster> _deactivated = new List<GraphicRaycaster>();

        public CareerGraph CurrentCareer
        {
            get
            {
                foreach (var career in Globals.CareerList)
                {
                    if (career.uid == careerId.Value)
                        return career;
                }

                return null;
            }
        }

        public CareerNode CurrentCareerChallenge
        {
            get
            {
                return CurrentCareer.GetNodeByID(challengeId.Value);
            }
        }

        protected override void Awake()
        {
            // Falls back to an event system under VRInput, including inactive children, when none
            // is active in the scene.
            _evt = FindObjectOfType<EventSystem>();
            if (_evt == null)
            {
                var vr = FindObjectOfType<VRInput>();
                _evt = vr.GetComponentInChildren<EventSystem>(true);
            }

            // Input is blocked from the moment a fade-out starts until a fade-in ends, so clicks
            // cannot land mid-transition.
            Fades.OnWillFadeOut += () => _evt.enabled = false;
            Fades.OnDidFadein += () => _evt.enabled = true;
            Fades.CrossFadeOpacity.Value = 1;

            selectedPlanet.Value = "";
            selectedTrack.Value = "";

            _keepInstanceAliveWhenDeactivated = true;

            StateManager.Instance.AddListener("game", this);

            // Every track selection is written to the game context and broadcast;
            // RefreshGameContext repeats the copy without the broadcast.
            selectedTrack.OnValueChanged += (x) =>
            {
                Globals.GameContext.trackId = x as string;
                Globals.NotifyGameContextChanged();
            };

            // Includes inactive canvases so panels enabled later already render against the UI
            // camera.
            var canvases = GetComponentsInChildren<Canvas>(true);
            foreach (var c in canvases)
            {
                c.worldCamera = Globals.UICamera;
            }
        }

        public void OnEnable()
        {
            _gcTime = _gcCheckTime;
            // Input stays off until the FadeIn coroutine finishes its fade.
            _evt.enabled = false;
            Fades.CrossFadeOpacity.Value = 1;

            Globals.PositionView(true);

            JServices.Get<IPassthrough>().Activate(true);

            StartCoroutine(FadeIn());

            if (VRInput.isVR && JMonoSingleton<VRHandedInputSelector>.Exists)
            {
                if (JMonoSingleton<VRHandedInputSelector>.Instance.RightPointer)
                    JMonoSingleton<VRHandedInputSelector>.Instance.RightPointer.enableFingerPointing = true;
                if (JMonoSingleton<VRHandedInputSelector>.Instance.LeftPointer)
                    JMonoSingleton<VRHandedInputSelector>.Instance.LeftPointer.enableFingerPointing = true;
            }
        }

        private void Start()
        {
            rc = FindObjectOfType<RenderToCubemap>();
            // The stateChange callback must run exactly once on every path. With scene "none" the
            // cubemap is cleared and the change is immediate. When this component is disabled, an
            // error is logged and there is no fade. Otherwise, at the fade midpoint the state
            // changes first, then the cubemap renders the new state, and only then the fade-in
            // runs.
            StateManager.Instance.OnCrossFade += (stateChange) =>
            {
                var uestates = StateManager.Instance.GetStateMachine("ui");

                string scene = uestates.CurrentScene;

                if (scene == "none")
                {
                    rc.FullClear();
                    stateChange();
                    return;
                }

                if (!enabled)
                {
                    Debug.LogError("Asking for cross fade but uicore not enabled on scene " + scene);
                    stateChange();
                    return;
                }

                Fades.CrossFade(0.5f,
                    (fadeIn) =>
                    {
                        stateChange();
                        rc.Render(() =>
                        {
                            fadeIn();
                        });
                    }, false);
            };
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Every PlayableAnimation below this object is deactivated, and passthrough is turned
            // off only if that service is registered.
            foreach (var a in GetComponentsInChildren<PlayableAnimation>(true))
            {
                a.gameObject.SetActive(false);
            }

            if (JServices.Exists<IPassthrough>())
            {
                JServices.Get<IPassthrough>().Activate(false);
            }
        }

        /// <summary>
        /// After the one-second fade-out, the current "game" state is re-checked, so a switch back
        /// to a ui state during the fade reactivates the object at once.
        /// </summary>
        void Dispose()
        {
            Fades.FadeOut(1, () =>
            {
                gameObject.SetActive(false);
                OnEnterState(StateManager.Instance.GetStateMachine("game").CurrentState);
            }, false);
        }

        public void OnEnterState(SingleState state)
        {
            if (state.Id.Contains("ui") || (Globals.GameType == GameType.MultiPlayer && Globals.photon.Spectator))
            {
                gameObject.SetActive(true);
            }
            else
            {
                // Only an active object is faded out, so repeated non-ui states do not fade again.
                if (gameObject.activeInHierarchy)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Only when the track's purchase count is above zero does this pin the "ui" state and push
        /// "loading"; otherwise nothing changes.
        /// </summary>
        public void TryPlay()
        {
            RefreshGameContext();

            TrackDesc trackDesc = Globals.TrackDescData.GetTrackById(Globals.GameContext.trackId);
            IAPEntry data;
            if (JServices.Get<IIAPChecker>().PurchasedCount(trackDesc.iap, out data, true) > 0)
            {
                StateManager.Instance.GetStateMachine("ui").PinState();
                StateManager.Instance.GetStateMachine("game").PushState("loading");
            }
        }

        public void ShowDesk(bool state)
        {
            desk.SetActive(state);
        }

        /// <summary>
        /// Runs the same purchase check, passing false instead of true, and reports it without
        /// touching any state machine.
        /// </summary>
        public bool TryPlayMulti()
        {
            RefreshGameContext();
            TrackDesc trackDesc = Globals.TrackDescData.GetTrackById(Globals.GameContext.trackId);
            IAPEntry data;
            if (JServices.Get<IIAPChecker>().PurchasedCount(trackDesc.iap, out data, false) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void OpenStore()
        {
            JServices.Get<IIAPChecker>().OpenStore(false, IAPEntry.Type.Other);
        }

        public void OpenStore(IAPEntry.Type type)
        {
            JServices.Get<IIAPChecker>().OpenStore(true, type);
        }

        /// <summary>
        /// An open store swallows the press. A registered callback receives the go-to-parent action
        /// and decides when, or whether, to call it.
        /// </summary>
        public void BackButton()
        {
            if (JServices.Get<IIAPChecker>().CloseStore()) return;

            if (backButtonCallback != null)
                backButtonCallback(() => { StateManager.Instance.GetStateMachine("ui").PushParentState(); });
            else
                StateManager.Instance.GetStateMachine("ui").PushParentState();
        }

        public Action<Action> backButtonCallback;

        public void RefreshGameContext()
        {
            // The 'as' cast yields null when the selected value is not a string.
            Globals.GameContext.trackId = selectedTrack.Value as string;
        }

        public void RegisterResults(CareerHistoryEntry history)
        {
            if (Globals.GameType == GameType.Career)
            {
                // Results reach the current career only in Career games.
                CurrentCareer.UpdateChallengeAfterRace(history);
            }
        }

        private IEnumerator FadeIn()
        {
            // Waits ten end-of-frame yields before the one-second fade-in, which then enables
            // input.
            for (int i = 0; i < 10; i++)
                yield return Globals.waitForEndOfFrame;

            Fades.FadeIn(1, () => _evt.enabled = true, false);
        }

        public void EnableInteraction(bool state)
        {
            // With false, every currently enabled raycaster in the scene is recorded once and
            // disabled. A second false call adds none, because those are already off. With true,
            // only recorded raycasters that still exist are re-enabled and the list is cleared, so
            // raycasters that were off beforehand stay off.
            if (!state)
            {
                var all = FindObjectsOfType<GraphicRaycaster>();
                foreach (var c in all)
                {
                    if (c.enabled && !_deactivated.Contains(c)) _deactivated.Add(c);
                }
            }

            foreach (var c in _deactivated)
            {
                if (c != null)
                    c.enabled = state;
            }

            if (state)
                _deactivated.Clear();
        }
    }
}
