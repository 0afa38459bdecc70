/*
 * A state-listener component whose enable, disable and state-entry handlers are empty; it only
 * holds a state pattern and a machine name.
 */
using UnityEngine;
using Meltetor.StateMachines;

namespace VRacer.UI.View
{
    public class UIGameModeListener : JMonoBehaviour, IStateListener
    {
        public void OnEnable()
        {
        }

        public void OnDisable()
        {
        }

        public ListeningToStates statePattern = new ListeningToStates();
        public string stateMachine = "";

        public void OnEnterState(SingleState state)
        {
        }
    }
}
