/*
 * Multiplayer start-line state. Sequence starts from OnEnable when _enabled is set, and for
 * spectators from SetupBikeForPlaying when it is not. Spectators skip the base bike setup. After
 * one frame, Sequence lets the master set the shared game state to StartLine and spawn the AI
 * bots. Every frame, Update keeps the local bike visible for non-spectators and pins networked
 * opponents to their observed pose with the engine off. It pushes "startrace" once a start command
 * time is set, and refreshes the ranking.
 */
using System.Collections;
using UnityEngine;
using Meltetor.StateMachines;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
    public class MultiplayerStartLineState : StartLineStateCommon
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            if (_enabled)
                StartCoroutine(Sequence());
        }

        protected override void SetupBikeForPlaying()
        {
            // A spectator has no bike of its own to set up.
            if (Globals.photon.Spectator)
            {
                if (!_enabled)
                    StartCoroutine(Sequence());
            }
            else
                base.SetupBikeForPlaying();
        }

        IEnumerator Sequence()
        {
            yield return Globals.waitForEndOfFrame;

            if(Globals.photon.IsMaster)
                JMonoSingleton<MultiGameStateController>.Instance.GameState = MultiGameState.StartLine;
            if (Globals.GameContext.aiCount > 0 && Globals.photon.IsMaster)
            {
                for (int i = 0; i < Globals.GameContext.aiCount; i++)
                {
                    // Bots take the grid slots after all players: with 4 players and 2 bots, slots
                    // 4 and 5.
                    var index = Globals.photon.Players.Count + i;
                    JMonoSingleton<PickupManager>.Instance.SpawnBot(index, Globals.Track.GetStartGridPosition(index), Globals.Track.startPosition.rotation);
                }
            }
        }

        void Update()
        {
            if (!Globals.photon.Spectator)
                Globals.MainBike.Visible = true;

            foreach (var opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
            {
                if (opponent.type == BikeEngine.BikeType.Multi)
                {
                    // The engine is kept off and the pose is copied from the network state, so
                    // opponents wait on the grid instead of simulating.
                    opponent.bike.CurrentMode = SpeedMode.EngineOff;
                    opponent.bike.transform.position = opponent.bike.photonObserver.state.position;
                    opponent.bike.transform.rotation = opponent.bike.photonObserver.state.rotation;
                }
            }

            // MultiplayerLoadingState sets startCommandTime to -1, so this state waits until a
            // start time of 0 or more arrives.
            if (JMonoSingleton<MultiGameStateController>.Instance.startCommandTime >= 0)
                JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("startrace");

            JMonoSingleton<OpponentManager>.Instance.InitRanking();
        }
    }
}
