/*
 * Fills a challenge recap panel. Init writes the three challenge goal lines, either as rank labels
 * or as time/score values, and shows the play button according to the unlock flag. PlayerScore
 * then shows the player's result with a medal icon. When there is no score, it hides that result
 * and shows the reward credits line instead.
 */
using UnityEngine;
using TMPro;
using Meltetor.UI;

namespace VRacer.UI.View
{
public class UIChallengeRecap : MonoBehaviour {

    public GameObject playButton;

    public ScoreDisplay[] challenges;

    public ScoreDisplay playerScore;

    public GameObject playerScoreContainer;

    public TextMeshProUGUI reward;

    public Sprite[] medalIcons;

    /// <summary>
    /// challenges and challengeGoals need at least three entries. Only the first three lines are
    /// written, but every entry gets isTime.
    /// </summary>
    public void Init(bool isTimeScore, bool challengeIsRank, int[] challengeGoals, bool isUnlocked = true)
    {
        foreach (ScoreDisplay score in challenges)
        {
            score.isTime = isTimeScore;
        }

        if (challengeIsRank)
        {
            for (int i = 0; i < 3; i++)
            {
                // Rank mode ignores challengeGoals and labels the lines with the localized rank
                // word and #1 to #3.
                challenges[i].ForceDisplay(JMonoSingleton<LocalizationManager>.Instance.Get("Rank") + " #" + (i + 1));
            }
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                challenges[i].SetTimeOrScore(challengeGoals[i]);
            }
        }
        
        if (playButton)
        {
            playButton.SetActive(isUnlocked);
        }
    }

    /// <summary>
    /// A score of zero or less counts as no result.
    /// </summary>
    public void PlayerScore(bool isTimeScore, bool challengeIsRank, int score, int medal, int rewardCredits)
    {
        if (reward)
        {
            reward.gameObject.SetActive(false);
        }

        if (playerScore && playerScoreContainer)
        {
            playerScoreContainer.SetActive(score > 0);
            if (score <= 0)
            {
                if (reward)
                {
                    reward.gameObject.SetActive(true);
                    // Process runs first so the text holds the localized string; its '*' is then
                    // replaced by the formatted credit amount.
                    reward.GetComponent<global::Meltetor.UI.LocalizedText>().Process();
                    reward.text = reward.text.Replace("*", Globals.FormatCredit(rewardCredits));
                }
                return;
            }

            playerScore.isTime = isTimeScore;
            if (challengeIsRank)
            {
                // In rank mode the score is the rank number itself.
                playerScore.ForceDisplay(
                    JMonoSingleton<LocalizationManager>.Instance.Get("Rank") + " #" + score
                );
            }
            else
            {
                playerScore.SetTimeOrScore(score);
            }

            // medal indexes medalIcons; a negative value clears the icon.
            if (medal >= 0)
            {
                playerScore.SetIcon(medalIcons[medal]);
            }
            else
            {
                playerScore.SetIcon(null);
            }
        }
    }

}
}
