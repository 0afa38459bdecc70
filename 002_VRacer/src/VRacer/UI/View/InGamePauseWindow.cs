/*
 * Pause menu whose buttons forward to the InGamePauseController found in a parent: resume, abort
 * or restart, options and photo. Each time the window is enabled, it turns pausing on in that
 * controller.
 */
using TMPro;
using UnityEngine;
using VRacer.Server;
using VRacer.UI.View;

namespace VRacer.UI.View {
    public class InGamePauseWindow: JMonoBehaviour
    {
        public OptionsPanelController optionsPanel;
        public Transform photoPreview;
        public TextMeshProUGUI debugLabel;

        public GameObject[] buttonsToHideInMulti;

        private void OnEnable() {
            var ctrl = GetComponentInParent<InGamePauseController>();
            if (ctrl) {
                ctrl.EnablePause = true;
            }
        }

        private void Start() {
            // In multiplayer, every object in buttonsToHideInMulti is hidden once, at Start.
            if (Globals.GameType == GameType.MultiPlayer) {
                foreach(var button in buttonsToHideInMulti) {
                    button.SetActive(false);
                }                
            }
        }

        public void Photo() {
            // The preview is created at the scene root, not under this window.
            var o = Instantiate(photoPreview);            
        }

        public void Resume() {
            GetComponentInParent<InGamePauseController>().TogglePause();
        }

        public void ShowOptions() {
            var ctrl = GetComponentInParent<InGamePauseController>();
            if (ctrl) {
                // Pausing stays off while the options panel replaces this window; it is turned on
                // again only through OnEnable.
                ctrl.EnablePause = false;
            }
            gameObject.SetActive(false);
            OptionsPanelController panel = Instantiate(optionsPanel, transform.parent);
            panel.panelToDisplayOnExit = gameObject;
        }

        public void Abort(bool restart) {
            GetComponentInParent<InGamePauseController>().Abort(restart);
        }
        
    }
}
