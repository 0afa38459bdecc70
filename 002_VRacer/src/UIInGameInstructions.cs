/*
 * Fills the instruction panel's localization keys from the current game mode, and hides combat
 * controls in Store, in Training and when the mode name is "race".
 */
using Meltetor.UI;
using UnityEngine;

public class UIInGameInstructions : MonoBehaviour {
    public LocalizedText title;
    public LocalizedText content;
    public GameObject combatControls;

    private void Awake() {
        title.key = Globals.GetModeName(Globals.GameContext.gameMode, !Globals.GameContext.weapons);
        content.key = "instructions_" + title.key;
        combatControls.SetActive(Globals.GameMode != GameMode.Store && Globals.GameMode != GameMode.Training && title.key != "race");
    }
}
