/*
 * Rewrites the label every frame with the profile's formatted display credits.
 */
using TMPro;
using UnityEngine;

public class BankDisplay : MonoBehaviour
{
    public TextMeshProUGUI label;

    void LateUpdate()
    {
        label.text = Globals.FormatCredit(Globals.Profile.CreditsDisplay);
    }
}
