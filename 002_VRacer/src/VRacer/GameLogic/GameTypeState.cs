/*
 * Sets Globals.GameType from the current "ui" state when enabled, using an inspector table that
 * maps state ids to game types, and logs each switch.
 */
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VRacer.GameLogic
{
    public class GameTypeState : JMonoBehaviour
    {
        [System.Serializable]
        public class StateToGameType
        {
            public string state;
            public GameType type;
        }

        public StateToGameType[] mapping;

        void OnEnable()
        {
            string currentState = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentState.Id;

            foreach(var state in mapping)
            {
                // The entry is lowercased but the current id is not, so only lowercase ids match;
                // the last matching entry wins.
                if(state.state.ToLower() == currentState)
                {
                    if(Globals.GameType != state.type)
                    {
                        JLog("Switching GameMode to " + state.type);
                        Globals.GameType = state.type;
                    }
                }
            }

        }
    }
}
