/*
 * Single-player loading state; in multiplayer it deactivates itself at once. Otherwise it runs the
 * shared fade-out and track load from LoadingStateCommon. Before loading, the base calls
 * FillGameContext, which sets challenge goals (skipped in career) and the previous personal high
 * score. After loading, OnTrackLoaded runs the base track setup, resets the main bike onto grid
 * slot 0, adds AI opponents, which can move the bike to another slot, and pushes "startline" on
 * the game state machine.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using VRacer.UI.View;
using Meltetor.StateMachines;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
    public class LoadingState : LoadingStateCommon
    {
        void OnEnable()
		{
            // for multiplayer, multiplayerLoadingState is being used instead (already for the lobby)
            if(Globals.GameType == GameType.MultiPlayer)
			{
                gameObject.SetActive(false);
                return;
            }

            FadeOut();
        }

        protected override void FillGameContext()
        {
            if (Globals.GameType != GameType.Career)
                Globals.GameContext.InitChallengeGoals(Globals.TrackDescData);

            // Read before Refresh, through a filter built from a race entry made from the current
            // game context.
            Globals.GameContext.previousPersonalHighScore = Globals.Profile.Stats.GetHighScore(new RaceEntryFilter(new RaceEntry(Globals.GameContext)));
            Globals.GameContext.Refresh();
        }

        protected override void OnTrackLoaded()
		{
            base.OnTrackLoaded();

            // The bike is placed before the AI are added, so AddAIOpponents can move it off slot
            // 0.
            PrepareTrackSinglePlayer();
            AddAIOpponents();
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("startline");
        }

        void PrepareTrackSinglePlayer()
		{
            // prepare track
            JMonoSingleton<TimeManager>.Instance.LoadCheckPointTimingsBestRace();
            Globals.Track.RefreshPickups(true, Globals.GameContext.turbo, Globals.GameContext.weapons);

            Globals.MainBike.DoReset();
            Globals.MainBike.Gears.SetGearSettings();
            Globals.MainBike.PickupController.ResetEnergy();
            Globals.MainBike.transform.position = Globals.Track.GetStartGridPosition(0);
            Globals.MainBike.transform.rotation = Globals.Track.startPosition.rotation;
            Globals.MainBike.AdjustToTrack();
            Globals.MainBike.ShowModel(true);
            Globals.Track.CheckCollisions = true;
            JServices.Get<IMusicManager>().PlayMusic();

            BikeEngine.globalState = BikeEngine.State.Race;
        }

        void AddAIOpponents()
		{
            // Stays 0 when there is no AI, so the bike keeps slot 0.
            int raceSizeIndex = 0;

            JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(false);
            if (Globals.GameContext.aiCount > 0)
            {
                // The player counts as one racer, so 3 AI give a race size of 4.
                int raceSize = Globals.GameContext.aiCount + 1;
                raceSizeIndex = JMonoSingleton<OpponentManager>.Instance.aiSettings.GetPlayerPositionOnStartGrid();
                Globals.MainBike.transform.position = Globals.Track.GetStartGridPosition(raceSizeIndex);
                Globals.MainBike.AdjustToTrack();

                for (int i = 0; i < raceSize - 1; i++)
                {
                    // Wraps around from the player's slot, giving each other slot once: with race
                    // size 4 and the player on slot 2, AI go to slots 3, 0 and 1.
                    raceSizeIndex = (raceSizeIndex + 1) % (raceSize);
                    JMonoSingleton<OpponentManager>.Instance.AddRaceOpponent("ai", null, null, Globals.Track.GetStartGridPosition(raceSizeIndex), Globals.Track.startPosition.rotation, BikeEngine.BikeType.AI);
                }
            }
        }
    }
}
