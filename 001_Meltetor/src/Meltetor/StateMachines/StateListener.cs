/*
 * Registers with a named state machine while enabled and switches a list of GameObjects on every
 * entered state. They go active when the state matches the pattern and inactive otherwise. Awake
 * hides them all first and logs when the pattern names states the machine lacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.StateMachines
{
    /// <summary>
    /// Base class to listen to your generic state machine
    /// </summary>
    public class StateListener : JMonoBehaviour, IStateListener
    {
        public ListeningToStates statePattern = new ListeningToStates();
        public List<GameObject> objectsToActivate;
        public string stateMachine = "";

        void Awake()
        {
            foreach (var go in objectsToActivate)
            {
                go.SetActive(false);
            }

            if (!statePattern.CheckStateExistence(StateManager.Instance.GetStateMachine(stateMachine)))
            {
                Debug.Log(gameObject.name + " has at least one missing state");
            }
        }

        public void OnEnable()
        {
            StateManager.Instance.AddListener(stateMachine, this);
        }

        public void OnDisable()
        {
            StateManager.Instance.RemoveListener(stateMachine, this);
        }

        public void OnEnterState(SingleState state)
        {
            var isValid = statePattern.IsValid(state);
            foreach (var go in objectsToActivate)
            {
                // All objects share one flag, so a non-matching state hides every one of them.
                go.SetActive(isValid);
            }
        }

        void OnValidate()
        {
            statePattern.RefreshStatePattern();
        }
    }
}
