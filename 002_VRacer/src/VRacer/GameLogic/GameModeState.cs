/*
 * Sets Globals.GameMode from the current "ui" state when enabled, using an inspector table that
 * maps state ids to modes.
 */
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VRacer.GameLogic
{
    public class GameModeState : JMonoBehaviour
    {
        [System.Serializable]
        public class StateToGameMode
        {
            public string state;
            public GameMode mode;
        }

        public StateToGameMode[] mapping;

        void OnEnable()
        {
            string currentState = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentState.Id;

            foreach(var state in mapping)
            {
                // Only the table entry is lowercased, so a current id with capitals never matches;
                // if several entries match, the last one wins.
                if(state.state.ToLower() == currentState)
                {
                    if(Globals.GameMode != state.mode)
                    {
                        Globals.GameMode = state.mode;
                    }
                }
            }

        }
    }
}
