/*
 * Cancels the running race once its state turns on. It disables bike calibration, fades the sound
 * effects and ends the local player's race at once. In multiplayer only the master acts further,
 * sending everyone back to the lobby. In single player it clears the opponents, stops the engine,
 * cleans up pickups and fades out to the pinned UI state.
 */
using DG.Tweening;
using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.GameLogic
{
	public class CancelRaceState : MonoBehaviour
	{
		private void OnEnable()
		{
			Calibration calib = Globals.MainBike.GetComponent<Calibration>();
            if ( calib )
            {
                calib.enabled = false;
            }

			JServices.Get<IMusicManager>().FadeSFX(false);

			// A multiplayer spectator has no race of its own, so the player is not ended.
			if (Globals.GameType != GameType.MultiPlayer || !Globals.photon.Spectator)
            {
				JMonoSingleton<OpponentManager>.Instance.Player.EndOfRace(Opponent.EndOfRaceMode.Instant);
			}


			if (Globals.GameType == GameType.MultiPlayer)
			{
				if (Globals.photon.IsMaster)
				{
					JMonoSingleton<MultiGameStateController>.Instance.TriggerReturnToLobbyCommand(true);
				}
			}
			else
			{
				JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(true);

				BikeEngine.globalState = BikeEngine.State.Off;
				JMonoSingleton<PickupManager>.Instance.Cleanup();

				Fades.FadeOut(1.0f, delegate
				{
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushPinnedState();
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
                });
			}
		}
	}
}
