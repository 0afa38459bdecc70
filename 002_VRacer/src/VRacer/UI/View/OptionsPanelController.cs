/*
 * Chooses the menu or in-game back button depending on whether a panel to return to is assigned.
 * It saves the local settings when this panel is disabled.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class OptionsPanelController : JMonoBehaviour {

        public GameObject panelToDisplayOnExit;
        public GameObject menuBackButton; // only for main menu options
        public GameObject inGameBackButton; // only for race options

        private bool _ready;

        private void Start ()
        {
            // A null panelToDisplayOnExit means main-menu use, and only the menu back button is
            // shown.
            menuBackButton.SetActive(panelToDisplayOnExit==null);
            inGameBackButton.SetActive(panelToDisplayOnExit!=null);
            _ready = true;
        }

        public void InGameExit()
        {
            panelToDisplayOnExit.SetActive(true);
            gameObject.SetActive(false);
            // The panel object is destroyed after it is deactivated, so OnDisable runs and saves
            // first.
            Destroy(gameObject);
        }

        private void OnDisable() {
		    // _ready blocks a save from a disable that happens before Start has run.
		    if(_ready) {
                JMonoSingleton<LocalSettingsManager>.Instance.Settings?.Save();
            }
        }
    }
}
