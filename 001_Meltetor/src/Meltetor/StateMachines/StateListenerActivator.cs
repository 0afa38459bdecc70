/*
 * Manages every StateActivated below it on one state machine. Awake gathers them, including
 * inactive ones. Once StateManager is ready, it hides each enabled child on its machine and warns
 * about children set to another machine. On each entered state, a child matching its include
 * pattern but not its exclude pattern is activated, and any other is disposed. Children with
 * activateOnLateUpdate are queued and handled in the next Update, with deactivations before
 * activations. IsReady becomes true only after that setup callback has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// Add this to a gameObject at the top of your state activators
    /// Check StateActivated
    /// </summary>
    public class StateListenerActivator : JMonoBehaviour, IStateListener
    {
        public string stateMachine = "ui";

        /// <summary>
        /// Entries set in the inspector are kept, and the children found in Awake are appended
        /// after them.
        /// </summary>
        [SerializeField]
        private List<StateActivated> _states = new List<StateActivated>();
        /// <summary>
        /// OnEnterState removes a child from one queue before adding it to the other, so it sits in
        /// at most one.
        /// </summary>
        private List<StateActivated> _toActivate = new List<StateActivated>();
        private List<StateActivated> _toDeactivate = new List<StateActivated>();
        /// <summary>
        /// A reused buffer for the activation pass in Update.
        /// </summary>
        private List<StateActivated> _tmp = new List<StateActivated>();

        private bool _isReady = false;
        public bool IsReady => _isReady;

        private void Awake()
        {
            // Passing true also finds children that are currently inactive.
            _states.AddRange(GetComponentsInChildren<StateActivated>(true));

            //Give names to UIStates for debug
            foreach (var state in _states)
            {
                state.DebugName = state.name;
            }

            StateManager.Instance.WhenReady(() =>
            {
                foreach (var stateActivated in _states)
                {
                    // Disabled components are skipped here but stay in _states and are still
                    // evaluated in OnEnterState.
                    if (stateActivated.enabled)
                    {
                        if (stateActivated.stateMachine != stateMachine)
                        {
                            Debug.LogWarning(stateActivated.gameObject.name + " has a UIState on " + stateActivated.stateMachine
                                + ", discarding because stateMAchine=" + stateMachine);
                            // Skipping only avoids the initial hide, and the child stays in
                            // _states.
                            continue;
                        }

                        if (!stateActivated.statePattern.CheckStateExistence(StateManager.Instance.GetStateMachine(stateMachine)))
                        {
                            Debug.LogError(stateActivated.gameObject.name + " has at least one missing state");
                        }
                        // Children start hidden until an entered state matches them.
                        stateActivated.gameObject.SetActive(false);
                    }
                }

                if (_states.Count == 0)
                {
                    Debug.LogError(name + " monitors no states at all. Consider removing it.");
                }

                _isReady = true;
            });
        }

        public void OnEnable()
        {
            StateManager.Instance.AddListener(stateMachine, this);
        }

        public void OnDisable()
        {
            // Checking Exists first avoids touching Instance when the manager is gone, for example
            // during teardown.
            if (StateManager.Exists)
            {
                StateManager.Instance.RemoveListener(stateMachine, this);
            }
            foreach (var stateActivated in _states)
            {
                // Destroyed children compare equal to null and are skipped.
                if (stateActivated != null)
                {
                    stateActivated.gameObject.SetActive(false);
                }
            }
        }

        void Update()
        {
            if (_toDeactivate.Count > 0)
            {
                foreach (var stateActivated in _toDeactivate)
                {
                    // Only children still active are disposed, and Dispose may delay the actual
                    // hide until its subscribers respond.
                    if (stateActivated != null && stateActivated.gameObject != null && stateActivated.gameObject.activeSelf)
                    {
                        stateActivated.Dispose();
                    }
                }
                _toDeactivate.Clear();
            }
            if (_toActivate.Count > 0)
            {
                foreach (var stateActivated in _toActivate)
                {
                    if (stateActivated != null && stateActivated.gameObject != null)
                    {
                        // Live entries are copied out and _toActivate is cleared before any
                        // SetActive call. Entries queued while activating therefore survive until
                        // the next Update.
                        _tmp.Add(stateActivated);
                    }
                }
                _toActivate.Clear();

                foreach (var stateActivated in _tmp)
                {
                    if (!stateActivated.gameObject.activeSelf)
                    {
                        stateActivated.gameObject.SetActive(true);
                    }
                }
                _tmp.Clear();
            }
        }

        public void OnEnterState(SingleState state)
        {
            foreach (var stateActivated in _states)
            {
                var valid = stateActivated.statePattern.IsValid(state) && !stateActivated.excludePattern.IsValid(state);
                if (stateActivated.activateOnLateUpdate)
                {
                    if (valid)
                    {
                        // If one state makes a child valid and a later state in the same frame
                        // makes it invalid, it moves to _toDeactivate. Only the last state entered
                        // before Update takes effect.
                        _toDeactivate.Remove(stateActivated);
                        if (!_toActivate.Contains(stateActivated))
                        {
                            _toActivate.Add(stateActivated);
                        }
                    }
                    else
                    {
                        _toActivate.Remove(stateActivated);
                        if (!_toDeactivate.Contains(stateActivated))
                        {
                            _toDeactivate.Add(stateActivated);
                        }
                    }
                }
                else
                {
                    if (valid)
                    {
                        stateActivated.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Children already hidden, or under an inactive parent, are not disposed
                        // again.
                        if (stateActivated.gameObject.activeInHierarchy)
                        {
                            stateActivated.Dispose();
                        }
                    }
                }
            }
        }

        public static bool IsActivatorReady(GameObject go)
        {
            // The search includes this GameObject itself and then its parents. With no activator
            // found, the method returns true so the caller is never blocked.
            var activator = go.GetComponentInParent<StateListenerActivator>();
            if (activator == null)
            {
                return true;
            }
            return activator.IsReady;
        }
    }
}
