/*
 * Drives the "other options" panel. Its toggles are bound to local settings, and it swaps between
 * the options view and the credits view. The forced-English toggle appears only when the default
 * language is not English. Changing it reveals the restart-game prompt. OnEnable resets the view,
 * and HideCredits reuses it to return from the credits.
 */
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class OptionsOthersController : MonoBehaviour {

	    public GameObject options;
        public GameObject creditButton;
        public GameObject creditPanel;
        public GameObject restartGame;

        public Toggle minimap;
        public Toggle showFPS;
        public Toggle showMPH;
        public Toggle helmet;
        public Toggle pilotNames;
        public Toggle raceline;
        public Toggle turnHelper;
        public Toggle hud;
        public Toggle english;

        private void OnEnable()
        {
            restartGame.SetActive(false);
            options.SetActive(true);
            creditButton.SetActive(true);
            creditPanel.SetActive(false);
            // The force-English toggle is hidden when the default language is already "en".
            english.gameObject.SetActive(LocalizationManager.Instance.defaultLanguage != "en");
        }

        public void ShowCredits()
        {
            options.SetActive(false);
            creditButton.SetActive(false);
            creditPanel.SetActive(true);
        }

        public void HideCredits()
        {
            // Reuses the reset in OnEnable, so leaving the credits also hides the restart prompt
            // again.
            OnEnable();
        }


        private void Start()
        {
            // Binding
            ToggleBinder.Bind(minimap.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.minimap);
	        ToggleBinder.Bind(helmet.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.helmet);
	        ToggleBinder.Bind(showFPS.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.showFpsOnDashboard);
	        ToggleBinder.Bind(showMPH.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard);
			ToggleBinder.Bind(pilotNames.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.pilotNames);
	        ToggleBinder.Bind(raceline.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.trackHelper);
	        ToggleBinder.Bind(turnHelper.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.turnHelper);
	        ToggleBinder.Bind(hud.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.hud);
			ToggleBinder.Bind(english.gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings.forceEnglish);
			// This listener is added after the binding, so it reacts to user changes and shows the
			// restart prompt.
			english.onValueChanged.AddListener(x => restartGame.SetActive(true));
        }
    }
}
