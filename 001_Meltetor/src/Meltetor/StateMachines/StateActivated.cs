/*
 * A component that shows its GameObject for states matching one pattern and not another. Its
 * StateListenerActivator parent turns the GameObject on and calls Dispose to turn it off. When
 * enabled, an optional extra condition can switch it straight back off. Dispose deactivates at
 * once when nothing subscribes to OnDispose. Otherwise it hands each subscriber a callback and
 * deactivates only after all of them have called it.
 */
using System;
using UnityEngine;

namespace Meltetor.StateMachines
{
    public class StateActivated : JMonoBehaviour
    {
        public string stateMachine = "ui";
        public StateActivatedAdditionalCondition condition;
        /// <summary>
        /// A state counts as matching when statePattern accepts it and excludePattern does not, as
        /// checked in CheckCompatibleStates and by the activator.
        /// </summary>
        public ListeningToStates statePattern = new ListeningToStates();
        public ListeningToStates excludePattern = new ListeningToStates();

        public bool activateOnLateUpdate;
        public event Action<Action> OnDispose;
        int _invokeCount;
        bool _disposing;

        public string DebugName { get; set; }

        void OnValidate()
        {
            statePattern.RefreshStatePattern();
            excludePattern.RefreshStatePattern();
        }

        private void OnEnable()
        {
            if (condition != null)
            {
                if (!condition.AdditionalCondition())
                {
                    gameObject.SetActive(false);
                }
            }
        }

        void OnDisable()
        {
            // Clearing the flag here lets a Dispose after the next activation run again, even if a
            // previous one never completed.
            _disposing = false; //failsafe
        }

        [ContextMenu("DebugListCompatibleStates")]
        void ListCompatibleStates()
        {
            JLog("List of " + stateMachine + " states compatible:");
            CheckCompatibleStates(StateManager.Instance.GetStateMachine(stateMachine).Root);
        }

        /// <summary>
        /// Walks the whole tree depth-first from the given state, logging every state the include
        /// and exclude patterns would let through.
        /// </summary>
        void CheckCompatibleStates(SingleState state)
        {
            if (statePattern.IsValid(state) && !excludePattern.IsValid(state))
            {
                JLog("Valid state: " + state.FullId);
            }
            foreach (SingleState child in state.Children)
            {
                CheckCompatibleStates(child);
            }
        }

        /// <returns>true if disposing, false if already disposing</returns>
        public bool Dispose()
        {
            // A second call while still waiting on subscribers returns false and does nothing.
            if (_disposing)
            {
                return false;
            }
            _disposing = true;
            if (OnDispose == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // With three subscribers the count starts at 3, and the third callback call brings
                // it to 0 and deactivates the object.
                _invokeCount = OnDispose.GetInvocationList().Length;
                OnDispose.Invoke(() =>
                {
                    _invokeCount--;
                    if (_invokeCount == 0)
                    {
                        gameObject.SetActive(false);
                    }
                });
            }
            return true;
        }
    }
}
