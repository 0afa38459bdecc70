/*
 * Runs the end-of-race sequence each time this object is enabled: it builds the race result, lets
 * the player's bike slow down for a time that depends on finishing rank, then fades out and tears
 * the race down. OnEnable chooses between a training path and a normal path, and both start
 * Decelerate. For a valid race, Decelerate computes score, rank, XP and credits into Globals, with
 * ComputeXPCredits doing the earnings. After the wait, the fade-out callback starts
 * PrepareForResultScreen, which releases race objects, submits leaderboard data, saves the profile
 * and pushes the next states. When the static debugEndRace flag is set outside VR,
 * PrepareForResultScreen pauses on an OnGUI overlay until Done is pressed.
 */
using System;
using System.Collections;
using System.Linq;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRacer.DataModel;
using VRacer.UI.View;
using Object = UnityEngine.Object;

namespace VRacer.GameLogic
{
    /// <summary>
    /// All of the work starts in OnEnable, so each activation of this game object begins a new
    /// end-of-race sequence.
    /// </summary>
    [RequireComponent(typeof(StateActivated))]
    public class EndOfRaceState : JMonoBehaviour
    {
        /// <summary>
        /// Seconds of deceleration and waiting when the race is not valid or the player finishes
        /// below third; the next two fields replace it for ranks 2–3 and for rank 1.
        /// </summary>
        public float endRaceSequenceTime = 5.0f;
        public float endRacePodiumSequenceTime = 8.0f;
        public float endRaceWinnerSequenceTime = 12.0f;
        public float time = 1.0f;

        /// <summary>
        /// Prefab that is instantiated for podium finishes outside training; _victoryFireworks
        /// keeps the instance so PrepareForResultScreen can destroy it.
        /// </summary>
        public VictoryFireworks victoryFireworks;
        /// <summary>
        /// When set, OnEnable marks the race valid and PrepareForResultScreen shows the debug
        /// overlay when not in VR; both shutdown paths reset it to false.
        /// </summary>
        public static bool debugEndRace;

        VictoryFireworks _victoryFireworks;
        /// <summary>
        /// Keeps the OnGUI overlay drawn and the wait loop in PrepareForResultScreen running until
        /// Done clears it.
        /// </summary>
        bool _doDebugEndRace;

        /// <summary>
        /// True when the pinned "ui" state contains "trackeditor"; such races are never valid, skip
        /// the replay and return to the pinned state instead of the podium.
        /// </summary>
        bool _fromTrackEditor;

        /// <summary>
        /// Text of the overlay fields, parsed to ints on every frame of the debug wait loop.
        /// </summary>
        string _debugTime;
        string _debugRaceRank;
        bool _debugNextRank;
        /// <summary>
        /// Target player rank for the overlay's "Next Rank" option; Done raises XP in steps of 100
        /// until this rank is reached.
        /// </summary>
        int _nextRank = 1;
        string _nextRankStr = "1";

        void OnEnable()
        {
            // Read first, because both coroutines branch on it later.
            _fromTrackEditor = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PinnedState.Contains("trackeditor");

            // A training state other than "none" means a training run: the result starts at rank
            // 4, which is above the podium cut-off unless Decelerate recomputes the rank for a
            // valid race.
            if(JMonoSingleton<StateManager>.Instance.GetStateMachine("training").CurrentStateId != "none") 
            {
                Globals.RaceResults = new RaceEntry(Globals.GameContext);
                Globals.RaceResults.rank = 4;

                StartCoroutine(Decelerate());
            }
            else
            {
                // Pickups are switched off so none can be collected while the bike slows down.
                foreach(PickupController pickupController in PickupController.AllPickups)
                {
                    pickupController.SetActive(false);
                }

                // In multiplayer this component disables its own object and builds no result.
                if(Globals.GameType == GameType.MultiPlayer)
                {
                    gameObject.SetActive(false);
                    return;
                }

                //Ignore the pushed triggers
                foreach (Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
                {
                    // Non-player bikes lose their Rigidbody and Collider, so they no longer
                    // collide during the slowdown; the player's bike keeps both.
                    if (opponent.bike.currentType != BikeEngine.BikeType.Player)
                    {
                        Destroy(opponent.bike.GetComponent<Rigidbody>());
                        Destroy(opponent.bike.GetComponent<Collider>());
                    }
                }

                Globals.RaceResults = new RaceEntry(Globals.GameContext);
                // Final time in integer milliseconds, as used by the division by 1000 in
                // Decelerate.
                Globals.RaceResults.time = JMonoSingleton<TimeManager>.Instance.FinalTimeInt;

                // Debug runs force the race valid so that scoring and earnings run.
                if(debugEndRace)
                {
                    Globals.GameContext.raceValid = true;
                }


                StartCoroutine(Decelerate());
            }
        }



        /// <summary>
        /// Coroutine; the bike decelerates even for an invalid race, using the default length.
        /// </summary>
        IEnumerator Decelerate()
        {
            // Cleared first so that an invalid race shows zero XP and credits.
            Globals.creditsEarned = 0;
            Globals.xpEarned = 0;

            if(_fromTrackEditor) Globals.GameContext.raceValid = false;

            // Stays at endRaceSequenceTime unless a valid race ends on the podium.
            float endOfRaceLength = endRaceSequenceTime;
            if (Globals.GameContext.raceValid)
            {
                // Distance is rounded to whole meters, e.g. 1234.6 m adds 1235.
                int distance = Mathf.RoundToInt(Globals.MainBike.progress.ProgressFromStartLineInMeters);
                Globals.Profile.lastSessionAchievements.mileage += distance;
                // Integer division, so 83999 ms adds 83 seconds.
                Globals.Profile.lastSessionAchievements.timeInRace += Globals.RaceResults.time / 1000;

                yield return Globals.waitForEndOfFrame;

                ScoreCalculator currentCalculator = Globals.CalculatorData.GetCalculator(Globals.GameMode);
                if(currentCalculator != null)
                {
                    // In MineAttack the calculator's total is replaced by MineAttackRaceState's
                    // TotalScore before GetTotalScore reads it; with no calculator the score is
                    // left as it was.
                    if(Globals.GameContext.gameMode == GameMode.MineAttack)
                    {
                        currentCalculator.totalScoreOverride = JMonoSingleton<MineAttackRaceState>.Instance.TotalScore;
                    }
                    Globals.RaceResults.score = currentCalculator.GetTotalScore();
                }
                

                if(Globals.GameType == GameType.WeeklyChallenge)
                {
                    int index = JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index;
                    Globals.Profile.raceHistory.AddWeekly(index, Globals.GameContext.gearSettingsIndex);
                }

                CareerNode currentNode;

                // Career challenge goals are copied into the context; the debug overlay later
                // reads entries 0 to 2 as gold, silver and bronze.
                if (Globals.GameType == GameType.Career)
                {
                    currentNode = JMonoSingleton<UICoreController>.Instance.CurrentCareerChallenge;
                    Globals.GameContext.challengeGoals = currentNode.ChallengeGoals;
                }

                // Ranks by time when the mode scores by time and by score otherwise, also passing
                // the player's position in the race; the rank drives the announcement, earnings
                // and podium effects.
                Globals.RaceResults.rank = Globals.GameContext.RefreshRank(Globals.GameContext.IsTimeScore ? Globals.RaceResults.time : Globals.RaceResults.score, JMonoSingleton<OpponentManager>.Instance.Player.rankInRace);

                // A new entry is created before ComputeXPCredits, which fills it for career races.
                Globals.CareerRaceResults = new CareerHistoryEntry();

                // Eliminator announces a win only for rank 1, MineAttack uses its own event, and
                // every other mode uses EndOfRace.
                AnnounceEvent announceEvent = AnnounceEvent.EndOfRace;
                switch(Globals.GameContext.gameMode)
                {
                    case GameMode.Eliminator:
                        announceEvent = Globals.RaceResults.rank == 1 ? AnnounceEvent.EndOfEliminator : AnnounceEvent.EndOfEliminatorLose;
                        break;
                    case GameMode.MineAttack:
                        announceEvent = AnnounceEvent.EndOfNeonRunner;
                        break;
                    default:
                        break;
                }

                JMonoSingleton<OpponentManager>.Instance.Player.bike.Announce(announceEvent, false);

                // Must come after the rank and CareerRaceResults are set, since ComputeXPCredits
                // reads both.
                ComputeXPCredits();

                //Store High Score
                JMonoSingleton<LeaderBoardService>.Instance.SubmitHighScore();

                //Enter End Of Race Effect
                if(Globals.RaceResults.rank <= 3)
                {
                    // Rank 1 gets 12 s and global fireworks; ranks 2 and 3 get 8 s.
                    endOfRaceLength = Globals.RaceResults.rank == 1 ? endRaceWinnerSequenceTime : endRacePodiumSequenceTime;
                    if(JMonoSingleton<StateManager>.Instance.GetStateMachine("training").CurrentStateId == "none")
                    {
                        _victoryFireworks = Instantiate(victoryFireworks);
                        _victoryFireworks.enableGlobal = (Globals.RaceResults.rank == 1);
                    }
                    JMonoSingleton<Haptics>.Instance.PlayOneShot(Globals.RaceResults.rank == 1 ? Haptics.Event.RaceWin : Haptics.Event.RacePodium, 1.0f);
                }
            }

            Globals.MainBike.Gears.Decelerate(endOfRaceLength, 0.0f);

            // The wait matches the deceleration length so the fade begins once the bike has
            // slowed.
            yield return new WaitForSeconds(endOfRaceLength);
			
			JServices.Get<IMusicManager>().FadeSFX(false);

			// PrepareForResultScreen starts from the fade callback, after the one-second fade-out
			// has finished.
			Fades.FadeOut(1.0f, () => {
				StartCoroutine(PrepareForResultScreen());
			});
        }

        /// <summary>
        /// Career races take earnings from the current career node, given the career graph, the
        /// earlier history for this challenge and the new entry; other races look up XP and credits
        /// by rank and difficulty in the progression settings.
        /// </summary>
        void ComputeXPCredits()
        {
            if (Globals.GameType == GameType.Career)
            {

                // The id is set first because GetPreviousHistory below looks it up.
                Globals.CareerRaceResults.SetId(JMonoSingleton<UICoreController>.Instance.CurrentCareer.uid, JMonoSingleton<UICoreController>.Instance.challengeId.Value);
                    
                Globals.CareerRaceResults.time = Globals.RaceResults.time;
                Globals.CareerRaceResults.score = Globals.RaceResults.score;
                Globals.CareerRaceResults.rank = Globals.RaceResults.rank;

                CareerGraph career = JMonoSingleton<UICoreController>.Instance.CurrentCareer;
                CareerNode node = JMonoSingleton<UICoreController>.Instance.CurrentCareerChallenge;

                Globals.creditsEarned = node.GetCredits(career, career.GetPreviousHistory(Globals.CareerRaceResults.id), Globals.CareerRaceResults);
                Globals.xpEarned = node.GetXP(career, career.GetPreviousHistory(Globals.CareerRaceResults.id), Globals.CareerRaceResults);

                // Any positive credit award flags the career selector that a challenge was just
                // unlocked.
                if (Globals.creditsEarned > 0)
                {
                    UICareerTrackSelector.challengeJustGotUnlocked = true;
                }

            }
            else
            {
                Globals.xpEarned = Globals.Settings.ProgressionToUse.GetXP(Globals.RaceResults.rank, Globals.GameContext.difficulty);
                Globals.creditsEarned = Globals.Settings.ProgressionToUse.GetCredits(Globals.RaceResults.rank, Globals.GameContext.difficulty);
            }
        }

        // Race SHUTDOWN
        IEnumerator PrepareForResultScreen()
        {
            // Training shutdown: hides and resets the bike, switches physics to Once, turns off
            // collisions and all bike engines, then pushes "endrace" on the training machine
            // instead of going to the podium.
            if(JMonoSingleton<StateManager>.Instance.GetStateMachine("training").CurrentStateId != "none")
            {
                Globals.MainBike.ShowModel(false);
                Globals.MainBike.DoReset();
                Globals.SimulationMode = Globals.PhysicsMode.Once;
                Globals.Track.CheckCollisions = false;

                BikeEngine.globalState = BikeEngine.State.Off;

                if(_victoryFireworks) Destroy(_victoryFireworks.gameObject);
                debugEndRace = false;

                JMonoSingleton<StateManager>.Instance.GetStateMachine("training").PushState("endrace");
            }
            else
            {
                // Normal shutdown: notify, stop collisions, log and prepare the replay, then reset
                // the bike before any debug override or leaderboard work.
                JMonoSingleton<GameManager>.Instance.NotifyOnPlayerStopRacing();
                Globals.Track.CheckCollisions = false;

                if(_victoryFireworks) Destroy(_victoryFireworks.gameObject);

                JMonoSingleton<AnalyticsManager>.Instance.LogTrackPlayed();

                if(!_fromTrackEditor) JServices.Get<IRaceReplayManager>().PrepareReplay();

                Globals.MainBike.ShowModel(false);
                Globals.MainBike.DoReset();
                Globals.SimulationMode = Globals.PhysicsMode.Once;
                //show debug overlay regardless of type of end
                if(debugEndRace && !(VRInput.isVR))
                {
                    //fake a result, wait until Done is pressed to go to next screen
                    _doDebugEndRace = true;

                    // Opponents get fake final times of 30, 31, 32… seconds, so they finish in
                    // list order while the overlay is open.
                    Globals.GameContext.raceValid = true;

                    float fakeTime = 30.0f;
                    int increment = 0;

                    foreach(Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
                    {
                        opponent.bike.progress.ForceFinalTime(fakeTime + increment);
                        increment++;
                    }

                    _debugTime = fakeTime.ToString();
                    _debugRaceRank = Globals.RaceResults.rank.ToString();

                    // Earnings are recomputed every frame, so the XP and Credits labels follow the
                    // edited time and rank.
                    while(_doDebugEndRace)
                    {
                        Globals.RaceResults.time = int.Parse(_debugTime);
                        Globals.RaceResults.rank = int.Parse(_debugRaceRank);

                        Globals.CareerRaceResults.time = Globals.RaceResults.time;
                        Globals.CareerRaceResults.score = Globals.RaceResults.score;
                        Globals.CareerRaceResults.rank = Globals.RaceResults.rank;

                        ComputeXPCredits();

                        yield return Globals.waitForEndOfFrame;
                    }

                    increment = 1;
                    // After Done the debug time is read as milliseconds, e.g. "83500" gives the
                    // player 83.5 s.
                    float fakeSeconds = int.Parse(_debugTime) * 0.001f;
                    JMonoSingleton<OpponentManager>.Instance.Player.bike.progress.ForceFinalTime(fakeSeconds);
                    // Opponents other than the player take one-second slots around the player's
                    // time, skipping the player's rank: with rank 2, opponents get time − 1, time
                    // + 1, time + 2.
                    foreach (Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
                    {
                        if(opponent.bike != Globals.MainBike)
                        {
                            if(increment == Globals.RaceResults.rank)
                            {
                                increment++;
                            }
                            opponent.bike.progress.ForceFinalTime(fakeSeconds + (increment - Globals.RaceResults.rank));
                            increment++;
                        }
                    }

                    // The score is recomputed after the forced final times.
                    ScoreCalculator currentCalculator = Globals.CalculatorData.GetCalculator(Globals.GameMode);
                    Globals.RaceResults.score = currentCalculator.GetTotalScore();

                    debugEndRace = false;
                }

                JMonoSingleton<LeaderBoardService>.Instance.SubmitQuickRaceHighScore();

                // Opponents are cleared only after the ghost submission has finished.
                while (JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.GhostSubmissionInProgress)
                {
                    yield return Globals.waitForEndOfFrame;
                }

                JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(true);

                //Race End
                BikeEngine.globalState = BikeEngine.State.Off;

                // Waits two frames, then saves the profile before the state change.
                yield return Globals.waitForEndOfFrame;
                yield return Globals.waitForEndOfFrame;
                Globals.Profile.Save(false);

                // Track-editor races go back to the pinned UI state, others to "podium"; then the
                // game machine switches to "ui".
                if(_fromTrackEditor)
                {
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushPinnedState();
                }
                else
                {
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("podium");
                }
                JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
            }
        }

    


        // Rank Screen
        private void OnGUI()
        {
            // Debug overlay drawn with immediate-mode GUI each frame while the wait loop in
            // PrepareForResultScreen runs.
            if(_doDebugEndRace)
            {
                GUILayout.Label("Gold: " + Globals.GameContext.challengeGoals[0].ToString());
                GUILayout.Label("Silver: " + Globals.GameContext.challengeGoals[1].ToString());
                GUILayout.Label("Bronze: " + Globals.GameContext.challengeGoals[2].ToString());

                GUILayout.Label("Time");
                _debugTime = GUILayout.TextField(_debugTime);
                GUILayout.Label("Race Rank");
                _debugRaceRank = GUILayout.TextField(_debugRaceRank);

                if(GUILayout.Button("Debug Achievement Completed"))
                {
                    JMonoSingleton<AchievementManager>.Instance.ForceCompletedForDebug();
                }

                if (GUILayout.Button("Debug Reward Completed"))
                {
                    JMonoSingleton<AchievementManager>.Instance.ForceCompletedForDebug();
                }


                _debugNextRank = GUILayout.Toggle(_debugNextRank, "Next Rank");
                if (_debugNextRank)
                {
                    _nextRankStr = GUILayout.TextField(_nextRankStr);
                    // A failed parse sets _nextRank to 0.
                    int.TryParse(_nextRankStr, out _nextRank);

                }
                // For time-based challenges the time field is overwritten each frame from the
                // entered rank: rank 1 gives the gold goal minus 100, rank 5 uses min(5,3)=3 and
                // gives the bronze goal plus 100; any parse or index exception is swallowed and
                // the field is left unchanged.
                if (!Globals.ChallengeIsRank)
                {
                    try
                    {
                        int rank = int.Parse(_debugRaceRank);
                        int proposedTime = Globals.GameContext.challengeGoals[Mathf.Min(rank, 3) - 1];
                        if(rank < 4)
                        {
                            proposedTime -= 100;
                        }
                        else
                        {
                            proposedTime += 100;
                        }
                        _debugTime = proposedTime.ToString();
                    }
                    catch(Exception)
                    {

                    }
                    

                }

                GUILayout.Label("XP:" + Globals.xpEarned.ToString());
                GUILayout.Label("Credits:" + Globals.creditsEarned.ToString());


                // Done ends the wait loop; with Next Rank, XP restarts at 0 and grows by 100 until
                // Ranking reports the target rank, then steps back by 100 to the last value
                // checked before it was reached.
                if (GUILayout.Button("Done"))
                {
                    _doDebugEndRace = false;
                    if (_debugNextRank)
                    {
                        Globals.Profile.raceHistory.xp = 0;
                        while (Ranking.GetPlayerRank() < _nextRank)
                        {
                            Globals.Profile.raceHistory.xp += 100;
                        }
                        Globals.Profile.raceHistory.xp -= 100;
                    }
                }
            }
        }
    }
}
