/*
 * Drives the multiplayer end-of-race screen. Each frame it shows the race-end countdown and
 * reveals the continue button to the master once the countdown reaches zero. It rebuilds the
 * arrivals list when the list's length changes. Disabling the window destroys it.
 */
using TMPro;
using UnityEngine;
using VRacer.UI.View;

namespace VRacer.UI.View {
    public class InGameEndMultiPlayerWindow : MonoBehaviour {
        public TextMeshProUGUI raceEnds;
        public GameObject continueButton;

        public Transform playerDisplay;
        public Transform playerListContainer;

        private int _displayedCount;

        private void OnEnable() {
            continueButton.SetActive(false);
        }

        // Update is called once per frame
        void Update() {
            int countdown = JMonoSingleton<MultiGameStateController>.Instance.RaceEndsInSeconds;
            // A countdown of 12 picks RACE_ENDS_IN_*_SECONDS with the asterisk replaced by 12;
            // zero or less picks RACE_ENDED.
            raceEnds.text = JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get(countdown > 0 ? "RACE_ENDS_IN_*_SECONDS" : "RACE_ENDED").Replace("*", countdown.ToString());
            
            continueButton.SetActive(countdown <= 0 && Globals.photon.IsMaster);

            var list = JMonoSingleton<MultiGameStateController>.Instance.Arrived;
            if (list.Count != _displayedCount) {
                // Refresh display
                _displayedCount = list.Count;
                // Destroy is deferred, so each row is detached first to drop childCount at once
                // and let the loop end. The loop stops at one row, so with no arrivals one row
                // remains.
                while (playerListContainer.childCount > Mathf.Max(1,list.Count)) {
                    Transform item = playerListContainer.GetChild(0);
                    item.SetParent(null);
                    Destroy(item.gameObject);
                }
                while (playerListContainer.childCount < list.Count) {
                    Transform item = Instantiate(playerDisplay, playerListContainer);
                }
                for (int i = 0; i < list.Count; i++) {
                    // Set content
                    playerListContainer.GetChild(i).GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text = list[i].Item1.playerName;
                    // Item2 is scaled by 0.001 before formatting, so 83500 becomes 83.5.
                    playerListContainer.GetChild(i).GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text = Timer.Display(list[i].Item2 * 0.001f);
                }
                // Three players with 40-unit rows give 80 + 2 * 40 = 160.
                playerListContainer.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 80 + (list.Count - 1) * playerDisplay.GetComponent<RectTransform>().rect.height);
            }
        }

        public void LeaveMultiplayerRace() {
             JMonoSingleton<MultiGameStateController>.Instance.TriggerReturnToLobbyCommand(false);
        }

        private void OnDisable() {
            Destroy(gameObject);
        }
    }
}
