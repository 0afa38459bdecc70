/*
 * On enable, shows or hides the win-only objects and writes the pilot names onto the podium
 * labels. On disable, it clears the names.
 */
using UnityEngine;
using TMPro;

public class PodiumAnimationController : MonoBehaviour
{
    public GameObject[] objectToShowOnWin;

    public bool win = true;

    public BikeFade[] pilots;
    public string[] pilotNames;

    public TextMeshPro[] nameDisplay;

    void OnEnable()
    {
        foreach (var o in objectToShowOnWin)
            o.SetActive(win);

        for (int i = 0; i < nameDisplay.Length; i++)
        {
            // pilotNames must have at least as many entries as nameDisplay.
            nameDisplay[i].text = pilotNames[i];
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < pilotNames.Length; i++)
        {
            // Names are emptied, so they must be filled again before the next enable.
            pilotNames[i] = "";
        }
    }
}
