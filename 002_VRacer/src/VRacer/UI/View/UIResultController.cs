/*
 * Fills the race results screen each time it is enabled, once the state listener activator reports
 * ready. It sets up the challenge recap, the player's time or score, a medal chosen from rank or
 * from the challenge goals, and the podium. It also shows the previous personal best with a
 * new-high-score indicator. All values come from Globals, and the medal object spawned here is
 * destroyed on disable.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
public class UIResultController : MonoBehaviour
{
    public UIChallengeRecap challengeRecap;
    public ScoreDisplay yourScore;
    public ScoreDisplay yourHighScore;
    public TextMeshProUGUI yourScoreTitle;
    public TextMeshProUGUI newHighScore;

    public Sprite[] medalIcons;
    public Medal medalPrefab;

    /// <summary>
    /// The medal spawned in OnEnable; it stays unset when no medal was earned.
    /// </summary>
    GameObject _medal;

    public Transform medalAnchor;

    public GameObject[] hideDuringResults;

    public float cashInTime = 3;
    public float cashInDelay = 0.5f;

    bool _hideButtons;
    
    void OnEnable()
    {
        // Until the activator reports ready for this object, enabling fills nothing.
        if (!Meltetor.StateMachines.StateListenerActivator.IsActivatorReady(gameObject)) return;

        if (Globals.GameType == GameType.WeeklyChallenge)
        {
            challengeRecap.gameObject.SetActive(false);
        }
        else
        {
            challengeRecap.Init(Globals.GameContext.IsTimeScore, Globals.ChallengeIsRank, Globals.GameContext.challengeGoals);
        }

        yourScoreTitle.text = Globals.GameContext.IsTimeScore ? "YOUR TIME" : "YOUR SCORE";

        yourScore.isTime = Globals.GameContext.IsTimeScore;
        yourHighScore.isTime = Globals.GameContext.IsTimeScore;

        // -1 means no medal; 0 to 2 index medalIcons and the goal list.
        int medal = -1;

        if (Globals.ChallengeIsRank)
        {
            VRacer.DataModel.ScoreCalculator calculator = Globals.CalculatorData.GetCalculator(Globals.GameMode);
            yourScore.SetTimeOrScore(calculator.GetTotalScore());
            if (Globals.RaceResults.rank <= 3)
            {
                // Ranks 1 to 3 map to medals 0 to 2, e.g. rank 2 gives medal 1.
                medal = Globals.RaceResults.rank - 1;
            }
        }
        else
        {
            // Goals are checked in order and the first one beaten wins. Times must be strictly
            // below a goal, scores strictly above. With score goals 300, 200, 100 and a score of
            // 250, medal becomes 1.
            for (int i = 0; i < 3; i++)
            {
                if (medal < 0)
                {
                    if (Globals.GameContext.IsTimeScore && Globals.RaceResults.time < Globals.GameContext.challengeGoals[i])
                    {
                        medal = i;
                    }
                    if (!Globals.GameContext.IsTimeScore && Globals.RaceResults.score > Globals.GameContext.challengeGoals[i])
                    {
                        medal = i;
                    }
                }

            }

            yourScore.SetTimeOrScore(Globals.GameContext.IsTimeScore ? Globals.RaceResults.time : Globals.RaceResults.score);

            if (Globals.GameContext.gameMode == GameMode.MineAttack)
            {
                // Mine Attack stores a derived rank: the medal index plus one, or 4 without a
                // medal.
                Globals.RaceResults.rank = medal >= 0 ? medal + 1 : 4;
            }
        }


        // Weekly challenges never show a medal, even in rank mode.
        if (Globals.GameType == GameType.WeeklyChallenge)
        {
            medal = -1;
        }

        if (medal >= 0)
        {
            yourScore.SetIcon(medalIcons[medal]);
            Medal mb = Instantiate<Medal>(medalPrefab, medalAnchor);
            mb.medalToShow = medal;
            _medal = mb.gameObject;
        }
        else
        {
            yourScore.SetIcon(null);
        }

        PodiumController podium = FindObjectOfType<PodiumController>();
        // The podium receives the medal index, including -1.
        podium.ShowPodium(medal);

        // A previous best of zero or less means there is none, so the line is hidden.
        yourHighScore.gameObject.SetActive(Globals.GameContext.previousPersonalHighScore > 0);
        if (yourHighScore.gameObject.activeInHierarchy)
        {
            yourHighScore.SetTimeOrScore(Globals.GameContext.previousPersonalHighScore);

            // Lower wins for times and higher wins for scores; an equal value is not a new high
            // score.
            bool isNewHighScore = Globals.GameContext.IsTimeScore && yourScore.timeOrScore < Globals.GameContext.previousPersonalHighScore ||
                !Globals.GameContext.IsTimeScore && yourScore.timeOrScore > Globals.GameContext.previousPersonalHighScore;

            // Every sibling of the label is switched the opposite way to isNewHighScore. The next
            // line then sets the label itself, overriding the value the loop gave it.
            for (int i = 0; i < newHighScore.transform.parent.childCount; i++)
            {
                newHighScore.transform.parent.GetChild(i).gameObject.SetActive(!isNewHighScore);
            }

            newHighScore.gameObject.SetActive(isNewHighScore);
        }
    }

    void OnDisable()
    {
        Destroy(_medal);
    }

    protected float LerpValue
    {
        get;
        set;
    }

    /// <summary>
    /// Tweens LerpValue from 0 to endValue over cashInTime seconds with DOTween.
    /// </summary>
    void StartLerp(float endValue)
    {
        LerpValue = 0;
        DOTween.To(
            () => { return LerpValue; },
            (x) => { LerpValue = x; },
            endValue,
            cashInTime
            );
    }


    public void Update()
    {
        // While _hideButtons is set, every listed object is deactivated again each frame.
        if (_hideButtons)
        {
            foreach (GameObject o in hideDuringResults)
                o.SetActive(false);
        }
    }
}
}
