using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using VRacer.UI.View;
using Meltetor.StateMachines;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
    public class MultiplayerLoadingState : LoadingStateCommon
    {
        public string spectatorModeState = "spectator";

        string _defaultState;

        void OnEnable()
        {
            // The inspector value is cached once, because uiStateToPush is overwritten on each
            // enable.
            if(_defaultState == null)
                _defaultState = uiStateToPush;

            // for single player, singlePlayerLoadingState is being used instead
            if (Globals.GameType != GameType.MultiPlayer)
            {
                gameObject.SetActive(false);
                return;
            }

            JMonoSingleton<MultiGameStateController>.Instance.startCommandTime = -1;

            // determine if spectator: spectators can't wait in lobby they can enter directly anytime
            // if the state is lower than preparing => load in lobby state
            uiStateToPush = Globals.photon.Spectator || (!Globals.photon.IsMaster && JMonoSingleton<MultiGameStateController>.Instance.GameState != MultiGameState.Lobby && JMonoSingleton<MultiGameStateController>.Instance.GameState != MultiGameState.Loading) ?
                spectatorModeState : _defaultState;

            if (uiStateToPush == spectatorModeState)
                Debug.Log("Spectator mode, Globals.photon.Spectator=" + Globals.photon.Spectator + " GameState=" + JMonoSingleton<MultiGameStateController>.Instance.GameState);

            FadeOut();
        }

        /// <summary>
        /// Three outcomes: back to the lobby, spectate, or race from the start line.
        /// </summary>
        protected override void OnTrackLoaded()
		{
            // in case of race in the lobby before door is open: go lobby state
            if (JMonoSingleton<MultiGameStateController>.Instance.GameState == MultiGameState.Lobby)
            {
                Fades.FadeIn();
                JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
                JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.InLobby;
                return;
            }

            // the master intentionally moved to spectator mode while in the lobby (master can't be a spectator during a race),  or a spectator joined while the race state was loading but not started yet
            if (Globals.photon.SpectacteWhileWaiting || (JMonoSingleton<MultiGameStateController>.Instance.GameState != MultiGameState.Loading && JMonoSingleton<MultiGameStateController>.Instance.GameState != MultiGameState.StartLine))
            {
                Fades.FadeIn();
                // move to spectator state, it will rebuild the bikes if needed
                JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("spectator");
                JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
                JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.InLobby;
                Globals.Track.RefreshPickups(true, Globals.GameContext.turbo, Globals.GameContext.weapons);
                JServices.Get<IMusicManager>().PlayMusic();
                return;
            }

            JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.Preparing;
            base.OnTrackLoaded();

            // check if spectate, then start lobby.
            if (Globals.photon.Spectator)
                Fades.FadeIn();
            else
            {
                // reset player - no following => no need to set values from multi state
                Globals.MainBike.PickupController.ResetEnergy();
                Globals.MainBike.DoReset();
                Globals.MainBike.Gears.SetGearSettings();
                // The grid slot comes from the player's index in the player list, so each client
                // takes a different slot.
                Globals.MainBike.transform.position = Globals.Track.GetStartGridPosition(Globals.MainBike.photonObserver.IndexInPlayerList);
                Globals.MainBike.transform.rotation = Globals.Track.startPosition.rotation;
                Globals.MainBike.AdjustToTrack();
                Globals.MainBike.ShowModel(true);
            }
            Globals.Track.CheckCollisions = true;
            Globals.Track.RefreshPickups(true, Globals.GameContext.turbo, Globals.GameContext.weapons);
            JServices.Get<IMusicManager>().PlayMusic();
            BikeEngine.globalState = BikeEngine.State.Race;

            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("startline");
        }
    }
}
