/*
 * Both public handlers close the window by destroying this object's parent, which takes this
 * component and its siblings with it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementListController : MonoBehaviour
{
    public AchievementController template;
    public Transform container;
    public Text title;

    private void Start()
    {
    }

    public void QuitWindow()
    {
        Destroy(transform.parent.gameObject);
    }

    public void OpenAchievementList()
    {
        Destroy(transform.parent.gameObject);
    }
}
