/*
 * Shows this rank HUD only when more than one opponent is racing and the mode is Combat,
 * Eliminator or FreeForAll. The check runs once in Start and again at each start-line crossing,
 * and the HUD is hidden when the player stops racing. The event handlers stay subscribed while the
 * object is inactive, so a later crossing can show it again.
 */
using UnityEngine;

public class RankHUD : MonoBehaviour
{
    void Start()
    {
        GameManager.Instance.OnPlayerCrossStartLine += OnCrossStartLine;
        GameManager.Instance.OnPlayerStopRacing += OnStopRacing;

        OnCrossStartLine();
    }

    void OnCrossStartLine()
    {
        if (OpponentManager.Instance.RaceOpponentActualCount > 1)
        {
            switch (Globals.GameMode)
            {
                case GameMode.Combat:
                case GameMode.Eliminator:
                case GameMode.FreeForAll:
                    gameObject.SetActive(true);
                    break;
                default:
                    gameObject.SetActive(false);
                    break;
            }
        }
        else
            gameObject.SetActive(false);
    }
    
    void OnStopRacing()
    {
        gameObject.SetActive(false);
    }

    int _count = -1;
}
