/*
 * On enable, starts the race. Automatic shifting follows the user setting only in free-for-all and
 * is forced on otherwise. It checks the boost start, switches pickups to recording when requested,
 * starts opponent recording, the opponents and the lap timer, and turns on haptics except for
 * multiplayer spectators. It also creates fresh score details, which Update advances every frame.
 * On disable, haptics are turned off.
 */
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
	public class RaceState : MonoBehaviour 
	{
        public float boostStartTime = 0.1f;

        void OnEnable()
		{
            Globals.raceStarted = false;
            Globals.MainBike.Gears.automaticShift = (Globals.GameMode == GameMode.FreeForAll) ?
                JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceAutomaticGear.Value : true;
            Globals.raceStarted = true;
            Globals.MainBike.CheckBoostStart(boostStartTime);

            if (Globals.GameContext.recordWeaponEvents) JMonoSingleton<PickupManager>.Instance.CurrentState = PickupManager.State.Recording;

            JMonoSingleton<OpponentManager>.Instance.RecordRace(!Globals.GameContext.recordOpponents);
            JMonoSingleton<OpponentManager>.Instance.StartRaceOpponents();
            JMonoSingleton<TimeManager>.Instance.StartLapTimer();

            // Haptics are skipped only when the game is multiplayer and the local player is a
            // spectator.
            if(Globals.GameType != GameType.MultiPlayer || !Globals.photon.Spectator)
                JMonoSingleton<Haptics>.Instance.Enable(1, true);

            // A new score record is made per race, and Update refreshes it each frame.
            Globals.NewScoreDetails();
        }

        void Update()
        {
            Globals.ScoreDetails.Update();
        }

        void OnDisable()
        {
            JMonoSingleton<Haptics>.Instance.Enable(1, false);
        }
    }
}
