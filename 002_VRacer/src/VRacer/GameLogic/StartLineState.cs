/*
 * Single-player start-line state. After base OnEnable, and if the object is still active, it loads
 * the ghosts for weekly challenges and for non-career time trials. It then resets the grid slot
 * counter and clears the ghost used for HUD time splits. Update takes one ghost per frame, adds it
 * as a replay opponent on the next grid slot and may pick it for the HUD time splits.
 */
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
    public class StartLineState : StartLineStateCommon 
	{
        int index;
        float _minTimeDelta = 0;

        // Use this for initialization
        protected override void OnEnable()
		{
            base.OnEnable();
        
            // Time Trial - load ghosts
            if (gameObject.activeInHierarchy)
			{
                _loadedGhosts.Clear();
                if (Globals.GameType == GameType.WeeklyChallenge || (Globals.GameType != GameType.Career && Globals.GameMode == GameMode.TimeTrial))
				{
                    JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.GetGhosts(_loadedGhosts);
                }

                // Ghosts start at grid slot 1, after the player's slot 0.
                index = 1;
                HUDCheckpoint.ghostForTimeSplits = null;
                
                // Starts high so the first ghost with a positive delta qualifies.
                _minTimeDelta = 1000f;
            }

            // Set whether or not the ghost setup ran.
            Globals.SimulationMode = Globals.PhysicsMode.Always;
        }

        // Update is called once per frame
        void Update () 
        {
            if (_loadedGhosts.Count > 0)
            {
                var ghost = _loadedGhosts[0];
                _loadedGhosts.RemoveAt(0);

                // only display compared time for 1st player (could be compared to me or the leaderboard)
                float minTime = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.TimeInLeaderboard > 0 ? JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.TimeInLeaderboard : 1000;
                float delta = minTime - ghost.raceTime;
                // The && binds before the ||, so a ghost is picked when its delta is above 0 and
                // below the best delta so far, or when it is the player's own ghost. With a
                // reference of 60, a 58 ghost (delta 2) is picked, then a 59 ghost (delta 1)
                // replaces it.
                if (delta > 0 && delta < _minTimeDelta || ghost.User == Globals.Profile.name)
                {
                    _minTimeDelta = delta;
                    var now = DateTime.Now;
                    ghost.ComputeTimeSplits(Track.currentTrack.TrackInfo);
                    // The player's own ghost gets an empty name on the HUD.
                    HUDCheckpoint.timeSplitOpponentName = ghost.User == Globals.Profile.name ? "" : ghost.User;
                    HUDCheckpoint.ghostForTimeSplits = ghost;
                }

                var opponentType = BikeEngine.BikeType.Replay;

                JMonoSingleton<OpponentManager>.Instance.AddRaceOpponent(ghost.User, ghost.Skin, ghost, Globals.Track.GetStartGridPosition(index), Globals.Track.startPosition.rotation, opponentType);

                // Each ghost takes the next grid slot, so slots run 1, 2, 3 and so on.
                index++;
            }
        }

        List<BikeAnimationController> _loadedGhosts = new List<BikeAnimationController>();
    }
}
