using UnityEngine;

/// <summary>
/// Shows one achievement as a result card under hook.
/// </summary>
public class UIResult_Achievements : MonoBehaviour
{
    public AchievementBase achievement;

    public AchievementController template;

    public Transform hook;

    // Start is called before the first frame update
    void Start()
    {
        Instantiate(template, hook).Init(achievement, true);
    }
}
