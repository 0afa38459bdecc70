/*
 * Runs the end-of-race screens by moving the "ui" state machine forward. OnEnable either jumps
 * straight to "replay" or pushes the first child state and shows the result screen. Each call to
 * Next destroys the current panel and shows the next pending item: a rank-up, the lobby upgrade
 * that may follow it, queued achievements one per call, and further unlocks. When none is pending,
 * Next advances the state and builds that state's panel, calling itself again when the state has
 * nothing to show. ShowPodium separately activates the win or lose animation, which resumes once
 * the rank or arcade state is reached.
 */
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using System.Collections.Generic;
using UnityEngine;
using VRacer;
using VRacer.DataModel;
using VRacer.Leaderboard;
using VRacer.UI.View;

// Gerer les affichages de l'ecran de fin d'une course, de l'ecran de fin d'une saison et du titre de victoire/defaite

public class PodiumController : JMonoBehaviour
{

    public Transform container;
    public GameObject resultScreen;
    public GameObject xpController;
    public UIResult_Unlock_Track unlockTrack;
    public UIResult_Unlock_Mode unlockMode;
    public UIResult_Unlock_Lobby unlockLobby;
    public UIResult_Unlock_Engine unlockEngine;
    public UIResult_CareerCup cupController;
    public UIResult_Achievements completeAchievement;
    public GameObject rankUpgrade;
    public GameObject reward;
    public PlayableAnimation win;
    public PlayableAnimation lose;
    private PlayableAnimation _winLoseAnim;

    public NeonMaterialColors neonColors;

    /// <summary>
    /// The single panel on screen; Next and OnDisable destroy it before anything replaces it.
    /// </summary>
    private GameObject _instantiated;

    /// <summary>
    /// Test if rank must be displayed
    /// </summary>
    private bool _newRank;
    public bool NewRank { get => _newRank; set => _newRank = value; }

    private StateMachine _ui;

    private bool _profileRoomUpgrade;

    public void Next()
    {
        // Only one result panel exists at a time, so the previous one is removed first.
        if (_instantiated)
        {
            Destroy(_instantiated);
        }

        // Pending items are checked in priority order. The room-upgrade flag is only set while a
        // new rank is shown, so the lobby unlock can only appear after a rank-up panel.
        if (_newRank)
        {
            _profileRoomUpgrade = JServices.Get<Meltetor.IProfileRoom>().IsRoomUpgrade();
            _newRank = false;
            _instantiated = Instantiate(rankUpgrade, container);
            JServices.Get<ISoundManager>().Play(AnnounceEvent.NewRank);
        }
        else if (_profileRoomUpgrade)
        {
            _profileRoomUpgrade = false;
            _instantiated = Instantiate(unlockLobby, container).gameObject;
        }
        else if (_justCompleted.Count > 0)
        {
            // The oldest achievement is shown, logged to analytics and dropped, so each call to
            // Next consumes exactly one.
            var ca = Instantiate(completeAchievement, container);
            JServices.Get<ISoundManager>().Play(AnnounceEvent.NewAchievement);
            _instantiated = ca.gameObject;
            ca.achievement = _justCompleted[0];
            JMonoSingleton<AnalyticsManager>.Instance.LogAchievement(ca.achievement);
            _justCompleted.RemoveAt(0);
        }
        else if (_ui.CurrentStateId == "unlock" && ShowUnlocks())
        {
            // nothing to do
        }
        else
        {
            // After "reward" or "arcade", the profile is saved at once and the sequence ends by
            // moving to "replay".
            if (_ui.CurrentStateId == "reward" || _ui.CurrentStateId == "arcade")
            {
                Globals.Profile.SaveNow();
                _ui.PushState("replay");
            }
            else
            {
                // In arcade play, the "arcade" state is pushed instead of the next sibling state.
                if (JMonoSingleton<ArcadeManager>.Instance.IsArcade)
                {
                    _ui.PushState("arcade");
                }
                else
                {
                    _ui.PushNextSiblingState();
                }

                // The switch acts on the state that was just entered.
                switch (_ui.CurrentStateId)
                {
                    // Resumes the win/lose animation, then calls Next again. With nothing pending,
                    // that call reaches the "reward"/"arcade" branch, saves and moves to replay.
                    case "arcade":
                        if (_winLoseAnim != null)
                        {
                            _winLoseAnim.Continue();
                            _winLoseAnim = null;
                        }
                        Next();
                        break;

                    // Entering "rank" marks unlocks as seen, shows the XP panel and resumes the
                    // podium animation.
                    case "rank":
                        JMonoSingleton<UnlockManager>.Instance.MarkUnlocked();
                        _instantiated = Instantiate(xpController, container);
                        if (_winLoseAnim != null)
                        {
                            _winLoseAnim.Continue();
                            _winLoseAnim = null;
                        }
                        break;

                    case "unlock":
                        // History is saved and newly unlocked items are computed before
                        // ShowUnlocks reads them. If nothing was unlocked, the sequence moves on
                        // at once.
                        SaveToHistory();

                        if (_ui.CurrentStateId == "unlock" && !ShowUnlocks())
                        {
                            Next();
                        }
                        break;

                    case "achievement":
                        // The list is filled here and then emptied one entry per call by the
                        // achievement branch at the top of Next.
                        _justCompleted = JMonoSingleton<AchievementManager>.Instance.GetJustCompleted();
                        Next();
                        break;

                    case "reward":
                        _instantiated = Instantiate(reward, container);
                        break;

                    case "cup":
                        // Champion cup animation
                        if (Globals.GameType == GameType.Career)
                        {
                            // Career values are read before and after registering the race
                            // results, so the changes decide which cup panel to show. A finished
                            // main branch wins over a new trophy, and a new trophy wins over a
                            // branch star change. If nothing changed, the state is skipped.
                            var previousCup = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedTrophy;
                            var previousBranchStar = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedBranchStarCount;
                            var previousNextUnlocked = JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipUnlockNext;
                            var wasPreviousBranchFinished = JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipMainBranchFinished;
                            JMonoSingleton<UICoreController>.Instance.RegisterResults(Globals.CareerRaceResults);
                            var newCup = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedTrophy;
                            var newBranchStar = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedBranchStarCount;
                            var newNextUnlocked = JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipUnlockNext;
                            var newBranchFinished = JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipMainBranchFinished;
                            JLog("previous cup=" + previousCup + " new cup=" + newCup + " previous branch=" + previousBranchStar + " new=" + newBranchStar);
                            if (newBranchFinished != wasPreviousBranchFinished)
                            {
                                var o = Instantiate(cupController, container);
                                o.state = UIResult_CareerCup.State.FinalCup;
                                _instantiated = o.gameObject;
                            }
                            else if (newCup != previousCup)
                            {
                                var o = Instantiate(cupController, container);
                                o.state = UIResult_CareerCup.State.Trophy;
                                _instantiated = o.gameObject;
                            }
                            else if (newBranchStar != previousBranchStar)
                            {
                                var o = Instantiate(cupController, container);
                                o.state = UIResult_CareerCup.State.BranchStar;
                                _instantiated = o.gameObject;
                            }
                            else
                            {
                                Next();
                            }
                        }
                        else
                        {
                            Next();
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Achievements still to display, consumed from the front.
    /// </summary>
    List<AchievementBase> _justCompleted = new List<AchievementBase>();

    private void OnEnable()
    {
        _ui = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
        JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
        // An invalid race, free-for-all mode or a custom track skips every result screen and goes
        // straight to the replay.
        if (!Globals.GameContext.raceValid || Globals.GameMode == GameMode.FreeForAll || Globals.GameContext.IsCustomTrack)
        {
            _ui.PushState("replay");
        }
        else
        {
            _ui.PushFirstChildState();
            _instantiated = Instantiate(resultScreen, container);
        }
    }

    private void OnDisable()
    {
        if (_instantiated)
        {
            Destroy(_instantiated);
        }
    }

    private void SaveToHistory()
    {
        // Only a valid race is added to history, but the profile is saved either way, and newly
        // unlocked items are recomputed for ShowUnlocks.
        if (Globals.GameContext.raceValid)
        {
            Globals.Profile.AddToHistory(Globals.RaceResults, Globals.ScoreDetails);
        }
        Globals.Profile.Save();

        JMonoSingleton<UnlockManager>.Instance.CheckNewlyUnlocked();
    }

    private bool ShowUnlocks()
    {
        // Each call takes one item from UnlockManager. In Career, track unlocks get no panel, and
        // the method moves on to the next item by calling itself.
        var unlocked = JMonoSingleton<UnlockManager>.Instance.GetNextUnlocked();
        if (unlocked != null)
        {
            switch (unlocked.type)
            {
                case Unlocked.Type.Track:
                    if (Globals.GameType == GameType.Career)
                    {
                        return ShowUnlocks();
                    }
                    else
                    {
                        var o = Instantiate(unlockTrack, container);
                        _instantiated = o.gameObject;
                        o.unlockable = unlocked;
                    }
                    break;

                case Unlocked.Type.Mode:
                    var m = Instantiate(unlockMode, container);
                    _instantiated = m.gameObject;
                    m.unlockable = unlocked;
                    break;

                case Unlocked.Type.CC:
                    var c = Instantiate(unlockEngine, container);
                    _instantiated = c.gameObject;
                    c.unlockable = unlocked;
                    break;
            }
        }

        // True whenever an item was taken from UnlockManager.
        return unlocked != null;
    }

    public void ShowPodium(int medal)
    {
        // Weekly challenges show no podium at all.
        if (Globals.GameType == GameType.WeeklyChallenge)
        {
            return;
        }

        if (medal < 0)
        {
            _winLoseAnim = lose;
            // The lose animation shows the player's pilot with the main bike's skin.
            lose.GetComponentInChildren<UIAnimatedPilotDisplay>(true).GetComponent<BikeFade>().skin = Globals.MainBike.GetComponent<BikeFade>().skin;
            _winLoseAnim.gameObject.SetActive(true);
        }
        else
        {
            _winLoseAnim = win;
            var anim = win.GetComponent<PodiumAnimationController>();
            // Any medal of 0 or more uses the win animation, but its win flag is set only for
            // medal 0.
            anim.win = medal == 0;
            if (Globals.ChallengeIsRank)
            {
                var leaderBoard = JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard;
                var highScore = leaderBoard.LastReadHighScore;
                Debug.Log($"Podium is set from {leaderBoard}");
                for (var i = 0; i < 3; ++i)
                {
                    Debug.Log($"Podium {highScore[i].user}");
                    var o = JMonoSingleton<OpponentManager>.Instance.GetReplayOrRaceOpponent(highScore[i].user);
                    anim.pilots[i].skin = o.skin;
                    anim.pilotNames[i] = o.name;
                    // Maps player IDs onto the neon palette starting from ID 1: with 8 colors, ID
                    // 1 gives index 0 and ID 0 wraps to 7.
                    anim.pilots[i].explicitNeonColorIndex = (o.playerdID - 1 + neonColors.bike.Length) % neonColors.bike.Length;
                    anim.pilots[i].gameObject.SetActive(true);
                }
            }
            else
            {
                for (var i = 0; i < 3; ++i)
                {
                    // Otherwise only the slot matching the medal shows the player; the other slots
                    // are hidden and their names cleared.
                    if (i == medal)
                    {
                        anim.pilotNames[i] = Globals.Profile.name;
                        anim.pilots[i].skin = Globals.MainBike.GetComponent<BikeFade>().skin;
                        anim.pilots[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        anim.pilots[i].gameObject.SetActive(false);
                        anim.pilotNames[i] = "";
                    }
                }
            }
            _winLoseAnim.gameObject.SetActive(true);
        }
    }
}
