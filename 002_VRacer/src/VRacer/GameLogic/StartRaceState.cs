/*
 * Runs the pre-race sequence once its GameObject is enabled. It turns on engine sound for every
 * race opponent and hides VR hands for non-spectators. It copies the lap count, resets the main
 * bike and starts its engine, and may switch pickups. It then spawns the countdown visuals and
 * saves local settings. After waiting CountDown.waitTime seconds it pushes the racing state onto
 * the "game" state machine and sets physics to run always. In multiplayer it finally marks the
 * player as racing.
 */
using Meltetor;
using Meltetor.StateMachines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.GameLogic
{
    [RequireComponent(typeof(StateActivated))]
    public class StartRaceState : MonoBehaviour
    {
        public CountDown countdownObjects;

        public string racingState = "racing";

        private void OnEnable()
        {
            // The coroutine restarts each time the component is enabled, so every activation
            // replays the full countdown.
            StartCoroutine(ActualCountDown());
        }

        IEnumerator ActualCountDown()
        {
            foreach (var item in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
            {
                item.bike.BikeFx.EnableEngineSound(true);
            }

            if (Meltetor.VR.VRInput.isVR && !Globals.photon.Spectator)
            {
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.ShowHands = false;
            }
            JMonoSingleton<OpponentManager>.Instance.TotalLapCount = Globals.GameContext.lapCount;
            Globals.MainBike.DoReset();

            // True in any non-multiplayer game, and for multiplayer players who are not
            // spectators. A spectator's bike keeps its current mode.
            if (Globals.GameType != GameType.MultiPlayer || !Globals.photon.Spectator)
            {
                Globals.MainBike.CurrentMode = SpeedMode.EngineOn;
            }
            // `&&` binds tighter than `||`. Pickups switch for the multiplayer master, or in
            // non-multiplayer games except SpeedCrusher and MineAttack. For example, a
            // single-player MineAttack race gives false, so pickups are left untouched.
            if (Globals.GameType == GameType.MultiPlayer && Globals.photon.IsMaster ||
                Globals.GameType != GameType.MultiPlayer && (Globals.GameMode != GameMode.SpeedCrusher && Globals.GameMode != GameMode.MineAttack) )
            {
                foreach (var item in PickupController.AllPickups)
                {
                    item.SwitchType(true);
                }
            }
            // The countdown visuals are spawned before the wait, so they play while the coroutine
            // sleeps.
            Instantiate(countdownObjects);
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.Save();
            yield return new WaitForSeconds(CountDown.waitTime);
            // The racing state is pushed only after the countdown delay has elapsed, followed by
            // the physics and multiplayer state changes.
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState(racingState);
            Globals.SimulationMode = Globals.PhysicsMode.Always;
            if (Globals.GameType == GameType.MultiPlayer)
            {
                JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.Racing;
            }
        }
    }
}
