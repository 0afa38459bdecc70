/*
 * Shows the player's rank every frame; ForceValue writes a fixed number and disables the
 * component, so LateUpdate stops overwriting it.
 */
using TMPro;
using UnityEngine;

public class RankDisplay : MonoBehaviour
{
    public TextMeshProUGUI label;


    public void ForceValue(int value)
    {
        label.text = value.ToString();
        this.enabled = false;
    }
    void LateUpdate()
    {
        label.text = Ranking.GetPlayerRank().ToString();
    }
}
