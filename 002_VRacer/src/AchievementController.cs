/*
 * Fills one achievement row's labels and progress bar from an achievement. For an entry shown as
 * complete, it calls RollBack before reading the fields and RollForward afterwards. The labels
 * therefore come from the rolled-back state, while the bar is drawn full.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementController : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;
    public TextMeshProUGUI level;
    public TextMeshProUGUI credits;
    public TextMeshProUGUI score;
    public Image progress;

    public string creditTemplate = "# credits";

    public void Init(AchievementBase ach, bool complete = false)
    {
        if (complete)
            ach.RollBack();

        title.text = ach.Title;
        desc.text = ach.Desc;
        level.text = ach.Level;
        score.text = ach.CurrentScore;
        credits.text = creditTemplate.Replace("#", Globals.FormatCredit(ach.Reward));
        progress.fillAmount = complete ? 1 : ach.Progress;

        if (complete)
            ach.RollForward();
    }
}
