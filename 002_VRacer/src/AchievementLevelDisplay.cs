/*
 * On enable, puts the manager's level string in the score label and the localized level name,
 * keyed by player level index, in the level label.
 */
using Meltetor.UI;
using TMPro;
using UnityEngine;

public class AchievementLevelDisplay : MonoBehaviour
{
    public TextMeshProUGUI level;
    public TextMeshProUGUI score;

    private void OnEnable()
    {
        score.text = JMonoSingleton<AchievementManager>.Instance.GetLevel();

        level.text = LocalizationManager.Instance.Get("achievement.level" + JMonoSingleton<AchievementManager>.Instance.GetPlayerLevelIndex().ToString());
    }
}
