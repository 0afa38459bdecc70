/*
 * Writes the player's profile name into the first child text on wake.
 */
using TMPro;
using UnityEngine;

namespace VRacer.UI.View
{
    public class PhotoLogo : MonoBehaviour
    {
        private void Awake()
        {
            GetComponentInChildren<TextMeshProUGUI>().text = Globals.Profile.name;
        }
    }
}
