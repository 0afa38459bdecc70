/*
 * Plays the results screen's cash-in. First earned credits count up on screen; then, after a
 * pause, earned XP counts up while the rank display refreshes and rank-ups are flagged to the
 * podium. Awake takes the earned amounts from globals. If a bonus multiplier is active, Start
 * multiplies them and uses up one of its remaining races. Profile credits and XP are written live
 * during the count, then settled again in OnDestroy, which also submits XP to the leaderboard.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIResult_XP_Controller : MonoBehaviour
{

  public float cashInTime = 3f;
  public float cashInDelay = 0.5f;
  public ScoreDisplay earnedXp;
  public ScoreDisplay credit;
  public ScoreDisplay totalXp;

  public ScoreDisplay nextRankXp;
  public RankDisplay nextRankDisplay;

  public Image xpBar;

  /// <summary>
  /// The tweened counter. StartLerp drives it from 0 to a target, and the loops in Start read it
  /// every frame.
  /// </summary>
  protected float LerpValue { get; set; }
  int _initialCredits, _initialXp;

  public int creditsEarned;
  public int xpEarned;

  private void Awake()
  {
    creditsEarned = Globals.creditsEarned;
    xpEarned = Globals.xpEarned;
  }

  [ContextMenu("LaunchForDebug")]
  void LaunchForDebug()
  {
    // Runs the whole cash-in sequence again from the editor context menu.
    StartCoroutine(Start());
  }

  // Start is called before the first frame update
  IEnumerator Start()
  {
    _initialCredits = Globals.Profile.raceHistory.credits;
    _initialXp = Globals.Profile.raceHistory.xp;

    RefreshRank(Globals.Profile.raceHistory.xp, 0);

    yield return Globals.waitForEndOfFrame;

    if (Globals.Profile.raceHistory.multiplierRemaining > 0)
    {
      if (Globals.Profile.raceHistory.creditMultiplier > 1)
      {
        credit.titleLabel.text = credit.titleLabel.text + " <color=\"white\">(X" + Globals.Profile.raceHistory.creditMultiplier.ToString() + ")</color>";
        // For example, 40 credits with a multiplier of 3 become 120, and the title gains "(X3)".
        creditsEarned *= Globals.Profile.raceHistory.creditMultiplier;
      }

      if (Globals.Profile.raceHistory.xpMultiplier > 1)
      {
        earnedXp.titleLabel.text = earnedXp.titleLabel.text + " <color=\"white\">(X" + Globals.Profile.raceHistory.xpMultiplier.ToString() + ")</color>";
        xpEarned *= Globals.Profile.raceHistory.xpMultiplier;
      }

      // Uses one race of the bonus; when none remain, both multipliers go back to 1.
      Globals.Profile.raceHistory.multiplierRemaining--;

      if (Globals.Profile.raceHistory.multiplierRemaining == 0)
      {
        Globals.Profile.raceHistory.creditMultiplier = 1;
        Globals.Profile.raceHistory.xpMultiplier = 1;
      }
    }

    StartLerp(creditsEarned);

    JServices.Get<ISoundManager>().Play(SoundEvent.UI_GetXP, gameObject);

    // Loops until the tween reaches its target exactly. With nothing earned, the value is already
    // equal and the loop is skipped.
    while (LerpValue != creditsEarned)
    {
      int amount = Mathf.RoundToInt(LerpValue);

      credit.SetTimeOrScore(amount);

      credit.ForceDisplay(Globals.FormatCredit(amount));

      Globals.Profile.raceHistory.credits = _initialCredits + amount;

      yield return Globals.waitForEndOfFrame;
    }

    yield return new WaitForSeconds(cashInDelay);

    JServices.Get<ISoundManager>().Play(SoundEvent.UI_GetXP, gameObject);

    // The rank is read before XP grows. Each frame the live rank differs, the podium is told and
    // currentRank rises by one, so a jump of two ranks triggers over two frames.
    int currentRank = Ranking.GetPlayerRank();

    StartLerp(xpEarned);
    while (LerpValue != xpEarned)
    {
      int amount = Mathf.RoundToInt( LerpValue );
      Globals.Profile.raceHistory.xp = _initialXp + amount;

      RefreshRank( _initialXp + amount, amount );

      if (Ranking.GetPlayerRank() != currentRank)
      {
        FindObjectOfType<PodiumController>().NewRank = true;
        currentRank++;
        JServices.Get<ISoundManager>().Play(SoundEvent.UI_RankUp, gameObject);
      }

      yield return Globals.waitForEndOfFrame;
    }
  }

  private void OnDestroy()
  {
    // Credits are reset to their value before the count, then EarnCredits adds the possibly
    // multiplied amount, so the live writes from Start are not added twice.
    Globals.Profile.raceHistory.credits = _initialCredits;
    Globals.Profile.EarnCredits(creditsEarned);

    // The check uses the unmultiplied global XP, while the stored total uses the possibly
    // multiplied xpEarned.
    if (Globals.xpEarned > 0)
    {
      Globals.Profile.raceHistory.xp = _initialXp + xpEarned;

      RaceEntryFilter filter = new RaceEntryFilter();
      filter.engine = -1;

      JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace).SubmitXP(Globals.Profile.name, Globals.Profile.raceHistory.xp, Globals.Profile.Stats.RaceCount(filter));
      JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace).PostPlayerPublicData();
    }
  }

  private void RefreshRank(int xpValue, int additional)
  {
    // Gets the rank index, the progress used as the bar fill and the next rank's value for
    // xpValue. The display shows the index plus one.
    Ranking.GetRank( xpValue,
      out int rankIndex,
      out float progress,
      out int nextRankValue);

    earnedXp.SetTimeOrScore(additional);
    totalXp.SetTimeOrScore(xpValue);
    nextRankDisplay.ForceValue(rankIndex + 1);
    nextRankXp.SetTimeOrScore(nextRankValue);
    xpBar.fillAmount = progress;
  }

  private void StartLerp(float endValue)
  {
    // Every count starts again from 0 and lasts cashInTime seconds.
    LerpValue = 0;

    DG.Tweening.DOTween.To(() => LerpValue, x => LerpValue = x, endValue, cashInTime);
  }
}
