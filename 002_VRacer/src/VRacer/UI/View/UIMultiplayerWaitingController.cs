/*
 * Offers two actions that can also be run from the Inspector context menu. One starts loading the
 * race through MultiGameStateController; the other pushes the "spectator" state onto the "ui"
 * state machine.
 */
using Meltetor;
using Meltetor.StateMachines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;

namespace VRacer.UI.View
{
    public class UIMultiplayerWaitingController : MonoBehaviour
    {
        void Update()
        {
        }
        [ContextMenu("Load")]
        public void PushReplay()
        {
            JMonoSingleton<MultiGameStateController>.Instance.LoadRaceCommand();
        }
        [ContextMenu("Replay")]
        public void Replay()
        {
            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("spectator");
        }
    }
}
