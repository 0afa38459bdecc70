/*
 * Runs a tutorial held in the "training" state machine. Enabling the component starts or resumes
 * the sequence, and each state entry updates the message, the buttons, the anims and the spawned
 * props. State ids act as tags by prefix and suffix: ids ending in "try" hand the leaning grid to
 * the user and turn on the look-straight warning, and ids starting with "grid" build a grid sized
 * by the digit after that prefix. Update advances the machine itself when the head leans the
 * required way in a move try state. Disabling destroys every spawned object and, unless the
 * machine stands on "beginrace", leaves training mode and resets the machine to "none".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.StateMachines;
using TMPro;
using Meltetor.VR;
using Meltetor.UI;
using VRacer.UI;

namespace VRacer.UI.View
{
    public class TrainingState : MonoBehaviour, IStateListener
    {
        /// <summary>
        /// Pairs a state id with a timeline controller; OnEnterState keeps the controller's
        /// GameObject active only while that state is current.
        /// </summary>
        [Serializable]
        public class Anims
        {
            public string state;
            public UITimelineStateController ctrl;
        }

        public Button next;
        public Button previous;
        public Button nextTry;
        public UIStateController playButton;
        public TextRevealer trainingMessage;
        public AudioClip validationSound;
        /// <summary>
        /// Horizontal local distance the warning canvas is placed on the side opposite the camera's
        /// turn.
        /// </summary>
        public float warningOffset = 100;
        /// <summary>
        /// Limit on the x part of the flattened, normalized camera forward, which is the sine of
        /// the yaw; 0.1 lets the head turn about 5.7 degrees before the warning shows.
        /// </summary>
        public float warningDeviation = 0.1f;

        public Transform warningCanvas;

        public List<Anims> anims = new List<Anims>();

        /// <summary>
        /// Starts empty so every suffix check in Update and CheckLookStraight is false before the
        /// first state entry.
        /// </summary>
        string _state = "";

        string _rootState;

        StateMachine _sm;

        public LeaningRangeGrid rangeGrid;
        /// <summary>
        /// Prefab fields are paired with private instance fields (_grid, _biker, _bike), which hold
        /// the spawned copies that this component later destroys.
        /// </summary>
        LeaningRangeGrid _grid;

        public Transform bikerLeaning;
        public Transform bikerHeadWrong;

        public Transform bikerPosition;

        Transform _biker;

        public BikeTrainingController bike;
        BikeTrainingController _bike;

        public List<string> statesWhereNextIsHidden;
        public List<string> statesWhereTryIsShown;

        void OnEnable()
        {
            next.gameObject.SetActive(true);

            if(UICoreController.Exists)
                UICoreController.Instance.mainPanel.Clear();

            // A machine at "none" is first placed on "main". The listener is added after that push
            // but before the child or sibling push, so it is in place for the state that follows.
            _sm = StateManager.Instance.GetStateMachine("training");
            if (_sm.CurrentStateId == "none")
            {
                _sm.PushState("main");
            }

            _sm.AddListener(this);
            if (_sm.CurrentStateId == "main")
            {
                _sm.PushFirstChildState();
            }
            else
            {
                // A profile resuming past "main" is given 10 xp only when it has none, so existing
                // xp is kept; the profile is saved locally before advancing.
                if (Globals.Profile.raceHistory.xp == 0)
                    Globals.Profile.raceHistory.xp = 10;
                Globals.Profile.Save(forceSaveToServer: false);

                _sm.PushNextSiblingState();
            }
        }

        private void OnDisable()
        {
            warningCanvas.gameObject.SetActive(false);
            next.gameObject.SetActive(false);
            previous.gameObject.SetActive(false);

            _sm.RemoveListener(this);

            trainingMessage.gameObject.SetActive(false);

            if (_biker)
                Destroy(_biker.gameObject);
            if (_grid)
                Destroy(_grid.gameObject);
            if (_bike)
                Destroy(_bike.gameObject);

            // Leaving on "beginrace" keeps training mode on for the race; on any other state,
            // training mode is turned off, the main bike is rebuilt and the machine goes back to
            // "none".
            if (_sm != null && _sm.CurrentStateId != "beginrace")
            {
                LocalSettingsManager.Instance.Settings.SetTrainingMode(false);
                Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();
                _sm.PushState("none");
            }

            // Both the controller and its anim object are switched off, so no timeline stays
            // visible after the training closes.
            foreach (var a in anims)
            {
                a.ctrl.gameObject.SetActive(false);
                a.ctrl.anim.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            CheckLookStraight();

            // The user drives the grid only in "try" states; in the other states the grid is not
            // under user control.
            if (_grid)
                _grid.userControlled = _state.EndsWith("try");


            // Left requires HeadLeaning -1 and right requires 1. A match advances to the next
            // sibling state and plays the validation sound event.
            if ((_state.EndsWith("movelefttry") && _grid && _grid.HeadLeaning == -1)
                || (_state.EndsWith("moverighttry") && _grid && _grid.HeadLeaning == 1))
            {
                _sm.PushNextSiblingState();
                JServices.Get<ISoundManager>().Play(SoundEvent.UI_TrainingValidation);
            }
        }

        string ProcessText(string input)
        {
            // The state id is used as a localization key: state "leaning" reads
            // "training.leaning". Each token found is replaced by the quoted display name of the
            // bound trigger for the current controller type.
            var result = JMonoSingleton<LocalizationManager>.Instance.Get("training." + input);

            if (result.Contains("$vr_f$"))
            {
                string button = VRInput.GetTrigger(LocalSettingsManager.Instance.Settings.inputSettings.fireButton).DisplayName(JMonoSingleton<LocalSettingsManager>.Instance.Settings.controllerType.Value);
                result = result.Replace("$vr_f$", "'" + button + "'");
            }

            if (result.Contains("$vr_e$"))
            {
                string button = VRInput.GetTrigger(LocalSettingsManager.Instance.Settings.inputSettings.energyButton).DisplayName(JMonoSingleton<LocalSettingsManager>.Instance.Settings.controllerType.Value);
                result = result.Replace("$vr_e$", "'" + button + "'");
            }

            return result;
        }

        void CheckLookStraight()
        {
            if (_state.Contains("try"))
            {
                // Zeroing y and normalizing gives the horizontal heading. Facing 30 degrees right
                // gives x = 0.5, which exceeds 0.1. Scale with Vector3.up keeps only the canvas's
                // y, so it moves to (-100, y, 0), opposite the turn.
                var v = Globals.UICamera.transform.forward;
                v.y = 0;
                v = v.normalized;

                if (Mathf.Abs(v.x) > warningDeviation)
                {
                    warningCanvas.gameObject.SetActive(true);
                    warningCanvas.localPosition = Vector3.Scale(warningCanvas.localPosition, Vector3.up) - Mathf.Sign(v.x) * warningOffset * Vector3.right;
                }
                else
                {
                    warningCanvas.gameObject.SetActive(false);
                }
            }
            else
            {
                warningCanvas.gameObject.SetActive(false);
            }
        }

        public void OnEnterState(SingleState state)
        {
            // Leaving "adjusttracking" stops the GridSine coroutine and removes its grid before
            // the new state is handled. StopAllCoroutines ends every coroutine on this component.
            if (_state.EndsWith("adjusttracking") && _grid != null)
            {
                StopAllCoroutines();
                Destroy(_grid.gameObject);
                _grid = null;
            }

            _state = state.Id;

            // Entering "readytorace" turns on training mode and rebuilds the main bike.
            if (state.Id == "readytorace")
            {
                LocalSettingsManager.Instance.Settings.SetTrainingMode(true);
                Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();
            }

            foreach (var a in anims)
                a.ctrl.gameObject.SetActive(state.Id == a.state);

            trainingMessage.gameObject.SetActive(true);
            trainingMessage.Reveal(ProcessText(state.Id));

            // Previous is shown only when a previous state exists and it is not "endrace".
            previous.gameObject.SetActive(state.Previous != null && state.Previous.Id != "endrace");

            // Next is hidden in states that show the try button. States in the hide list still
            // show it outside VR. For example, a hide-listed state on desktop keeps Next.
            next.gameObject.SetActive(!statesWhereTryIsShown.Contains(state.Id) && (!statesWhereNextIsHidden.Contains(state.Id) || !VRInput.isVR));
            nextTry.gameObject.SetActive(statesWhereTryIsShown.Contains(state.Id));

            // The biker model is replaced on every entry; only "leaning" and "headwrong" spawn a
            // new one.
            if (_biker)
                Destroy(_biker.gameObject);

            if (state.Id == "leaning")
            {
                _biker = Instantiate(bikerLeaning, bikerPosition);
            }
            if (state.Id == "headwrong")
            {
                _biker = Instantiate(bikerHeadWrong, bikerPosition);
            }
            // A grid survives only across consecutive "grid" states, where it is re-initialized.
            // "grid3..." gives Init(3). Substring takes exactly one character, so such ids need a
            // digit in the fifth position or int.Parse throws.
            if (_grid != null && !state.Id.StartsWith("grid"))
            {
                Destroy(_grid.gameObject);
                _grid = null;
            }

            if (state.Id.StartsWith("grid"))
            {
                if (_grid == null)
                {
                    _grid = Instantiate(rangeGrid);
                }

                _grid.Init(int.Parse(state.Id.Substring("grid".Length, 1)));
            }

            // The training bike exists exactly while a grid does.
            if (_grid && _bike == null)
            {
                _bike = Instantiate(bike, bikerPosition);
            }

            if (!_grid && _bike != null)
            {
                Destroy(_bike.gameObject);
            }

            if (state.Id.EndsWith("beginrace"))
            {
                playButton.PushState();
            }

            // Entering any state ending in "done" sends the "ui" machine to "selectmode".
            if (state.Id.EndsWith("done"))
            {
                StateManager.Instance.GetStateMachine("ui").PushState("selectmode");
            }

            // These calls need _grid, which was destroyed above for any id not starting with
            // "grid", so handlebar states must also carry that prefix.
            if (state.Id.EndsWith("countersteertry"))
            {
                _grid.CreateHandleBar(1);
            }

            if (state.Id.EndsWith("verticalbartry"))
            {
                _grid.CreateHandleBar(2);
            }

            if (state.Id.EndsWith("adjusttracking"))
            {
                StartCoroutine(GridSine());
            }
        }

        /// <summary>
        /// Builds its own grid with Init(0) and, every frame, sets scale[0] to swing between 0.15
        /// and 0.3 over a 2π-second period (0.225 at time 0, 0.3 when the sine is 1). It runs until
        /// stopped from OnEnterState.
        /// </summary>
        IEnumerator GridSine()
        {
            _grid = Instantiate(rangeGrid);
            _grid.Init(0);

            while (true)
            {
                _grid.scale[0] = Mathf.Lerp(0.15f, 0.3f, 0.5f + Mathf.Sin(Time.time) / 2);
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
