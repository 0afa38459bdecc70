/*
 * On each enable, shows the manager's incentive achievement in the linked row, or hides this
 * object when GetIncentive returns null.
 */
using UnityEngine;

public class AchievementIncentiveController : MonoBehaviour
{
    public AchievementController controller;

    private void OnEnable()
    {
        var ach = JMonoSingleton<AchievementManager>.Instance.GetIncentive();

        if (ach == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            controller.Init(ach);
        }
    }
}
