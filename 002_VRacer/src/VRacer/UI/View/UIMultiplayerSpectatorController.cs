/*
 * Controls the multiplayer spectator toolbar in VR and flat-screen modes. In VR the 2D toolbar is
 * destroyed. Without VR the replay canvas becomes a screen overlay, and the buttons are cloned
 * into a 2D container. Update then shows master-only or client-only buttons every frame. Start is
 * shown only once the race command has not been sent, all players are ready and at least one
 * virtual player exists.
 */
using Meltetor;
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.VR;

namespace VRacer.UI.View
{
    public class UIMultiplayerSpectatorController : MonoBehaviour
    {
        public bool simulateVRinEditor = true;

        public Canvas replayScreen;
        public GameObject toolbar2d;
        public Transform buttonContainer;
        public Button startRace;
        public Button abortRace;
        public Button leaveButton;
        private bool _aborting;

        /// <summary>
        /// In the editor, simulateVRinEditor makes the non-VR path behave as VR.
        /// </summary>
        private bool UseVR => VRInput.isVR || (Application.isEditor && simulateVRinEditor);

        private void Awake()
        {
            if (UseVR)
            {
                toolbar2d.SetActive(false);
                Destroy(toolbar2d);
            }
        }

	    private void Start()
	    {
            if (!UseVR)
            {
                replayScreen.renderMode = RenderMode.ScreenSpaceOverlay;

                // Make copies of 3D buttons for 2D displays
                abortRace = Instantiate(abortRace, buttonContainer);
                leaveButton = Instantiate(leaveButton, buttonContainer);
                startRace = Instantiate(startRace, buttonContainer);
            }
        }

        private void OnEnable() => JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();

        private void Update()
        {
            // _aborting is cleared whenever this client is not the master, so a new master starts
            // with the abort button available.
            if(!Globals.photon.IsMaster) _aborting = false;
            leaveButton.gameObject.SetActive(!Globals.photon.IsMaster);
            abortRace.gameObject.SetActive(Globals.photon.IsMaster);
            startRace.gameObject.SetActive(Globals.photon.IsMaster
                                           && JMonoSingleton<MultiGameStateController>.Instance.startCommandTime < 0f
                                           && JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersReady
                                           && Globals.photon.VirtualPlayers.Count >0);

            // This runs after the generic visibility line, so the abort button stays hidden while
            // an abort is pending.
            if (Globals.photon.IsMaster && _aborting) abortRace.gameObject.SetActive(false);
        }

        public void StartMultiplayer() => JMonoSingleton<MultiGameStateController>.Instance.TriggerRPCStartCommand();

        public void Abort()
        {
            _aborting = true;
            // A negative startCommandTime means the start was never issued, so the race is
            // cancelled. Otherwise the running race is aborted.
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game")
                .PushState(JMonoSingleton<MultiGameStateController>.Instance.startCommandTime < 0f ? "cancelrace" : "abortrace");

            abortRace.gameObject.SetActive(false);
        }
    }
}
