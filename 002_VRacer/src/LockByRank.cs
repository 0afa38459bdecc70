/*
 * Overlay that locks its parent menu entry until the player reaches a required rank. Init either
 * destroys the overlay when the rank is met, or shows the target rank and makes the parent
 * non-interactive and half transparent. OnClick shows a localized popup with the rank put in place
 * of each "*".
 */
using UnityEngine;
using UnityEngine.UI;
using Meltetor.UI;
using Meltetor.UI.Interface;
using VRacer.DataModel;
using VRacer.UI.View;


public class LockByRank : MonoBehaviour
{
    int _targetRank;

    public void Init(int targetRank)
    {
        _targetRank = targetRank;
        // A player rank equal to or above the target counts as unlocked.
        if (Ranking.GetPlayerRank() >= targetRank)
        {
            Destroy(gameObject);
        }
        else
        {
            GetComponentInChildren<RankDisplay>().ForceValue(targetRank);
            Selectable selectable = transform.parent.GetComponent<Selectable>();
            if (selectable)
            {
                selectable.interactable = false;
            }

            // The CanvasGroup dims the whole parent entry, including its children.
            transform.parent.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
        }
    }

    public void OnClick()
    {
        string key = "messages.unlockFeature";
    
        // Any UICareerToggle above this object selects the career wording.
        if (GetComponentInParent<UICareerToggle>() != null)
        {
            // Special case for career mode unlock.
            key = "messages.unlockCareerFeature";
        }
        
        string message = JMonoSingleton<LocalizationManager>.Instance.Get(key).Replace("*",_targetRank.ToString());
        
        PopupContext context = new PopupContext("lockedTitle", message);
        // The message was localized above, so the popup must not translate it again.
        context.skipLocalization = true;
        JMonoSingleton<LobbyManager>.Instance.DisplayPopup(context);
    }
}
