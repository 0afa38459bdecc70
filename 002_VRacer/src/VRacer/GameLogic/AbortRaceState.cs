/*
 * Ends a race that is being aborted once its state turns on. It first fades the sound effects. In
 * multiplayer the master client sends everyone back to the lobby, while any other client hides its
 * bike, stops the engine and switches to spectating. In single player every opponent ends its race
 * as aborted; then, after a three-second wait and a one-second fade-out, the race is torn down and
 * the game either reloads or goes back to the pinned UI state.
 */
using DG.Tweening;
using Meltetor.StateMachines;
using System.Collections;
using UnityEngine;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
	public class AbortRaceState : MonoBehaviour
	{
		public string restartState = "loading";

		public void OnEnable()
		{
			JServices.Get<IMusicManager>().FadeSFX(false);
			if (Globals.GameType == GameType.MultiPlayer)
			{
				if (Globals.photon.IsMaster)
				{
					JMonoSingleton<MultiGameStateController>.Instance.TriggerReturnToLobbyCommand(true);
				}
				else
				{
					Globals.MainBike.ShowModel(false);
					BikeEngine.globalState = BikeEngine.State.Off;
					JMonoSingleton<GameManager>.Instance.NotifyOnPlayerStopRacing();
					Globals.photon.SpectacteWhileWaiting = true;
					// The "ui" machine gets the spectator screen before the "game" machine
					// switches to its "ui" state.
					JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("spectator");
					JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
				}
			}
			else
			{
				foreach (Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
				{
					// Single player only: opponents finish with the abort mode before the delayed
					// teardown in Wait.
					opponent.EndOfRace(Opponent.EndOfRaceMode.AbortInRace);
				}
				StartCoroutine(Wait());
			}
		}

		private IEnumerator Wait()
		{
			yield return new WaitForSeconds(3.0f);

			// Teardown runs inside the fade-out callback, once the screen has faded.
			Fades.FadeOut(1.0f, delegate
			{

				JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(true);

				BikeEngine.globalState = BikeEngine.State.Off;
				JMonoSingleton<PickupManager>.Instance.Cleanup();
				JMonoSingleton<GameManager>.Instance.NotifyOnPlayerStopRacing();
				// Globals.restart picks between reloading through the game machine's "loading"
				// state and returning to the pinned menu.
				if (Globals.restart)
				{
					JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("loading");
				}
				else
				{
					JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushPinnedState();
					JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
				}
			});

		}
	}
}
