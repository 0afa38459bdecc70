/*
 * Runs the multiplayer pre-race lobby screen. Each frame, Update shows buttons by role (master or
 * not) and by the shared ready state from MultiPlayerStateController. It also rebuilds the player
 * list with ready marks and picks the tip. When everyone is ready, the master's start button fires
 * by itself after ten seconds. The window destroys itself when MultiGameStateController raises
 * OnStartRaceRequested.
 */
using TMPro;
using UnityEngine;
using VRacer.UI.View;
using UnityEngine.UI;
using Meltetor.UI;

namespace VRacer.UI.View {
    public class InGameStartWindow : MonoBehaviour {
        public LocalizedText tip;
        public GameObject abortButton;

        public GameObject forceReady;

        public GameObject startButton;

        public GameObject readyButton;
        public GameObject optionsButton;

        public OptionsPanelController optionsPanel;
        private OptionsPanelController _optionsPanel;

        public Transform playerDisplay;
        public Transform playerListContainer;

        public string adjustBikeTip = "adjustBikeTip";
        public string masterWaitForReadyTip = "masterWaitForReadyTip";
        public string masterStartTip = "masterStartTip";
        public string slavePressReadyTip = "slavePressReadyTip";
        public string slaveWaitForStartTip = "slaveWaitForStartTip";

        /// <summary>
        /// Seconds left before the start button triggers on its own.
        /// </summary>
        private float _autoStartCountDown;

        private float _readyTime;

        public void ShowOptions() {
            gameObject.SetActive(false);
            _optionsPanel = Instantiate(optionsPanel, transform.parent);
            _optionsPanel.panelToDisplayOnExit = gameObject;
        }

        public void ForceOtherPlayersReady() {
            JMonoSingleton<MultiGameStateController>.Instance.TriggerForceReadyCommand();
        }

        public void Ready() {

            // Returns at once if the player is already ready, so repeated presses do nothing.
            if (JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState == MultiPlayerState.Ready) {
                return;
            }
            
            // Calibration on the main bike, if present, is turned off from the moment the player
            // is ready.
            var cali = Globals.MainBike.GetComponent<Calibration>();
            if (cali) {
                cali.enabled = false;
            }

            // An options panel opened from this window is destroyed, with its exit target cleared
            // first, and this window is shown again in its place.
            if (_optionsPanel != null) {
                _optionsPanel.panelToDisplayOnExit = null;
                Destroy(_optionsPanel.gameObject);
                gameObject.SetActive(true);
            }

            _readyTime = Time.time;

            JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.Ready;

            if (readyButton) {
                readyButton.SetActive(false);
            }
            if (optionsButton) {
                optionsButton.SetActive(false);
            }
        }

        private void OnEnable() {

            LocalizedText.SetTextKey(tip.gameObject, adjustBikeTip, null);

            // Outside multiplayer the component disables itself, so Update stops running and the
            // tip stays at adjustBikeTip.
            if (Globals.GameType != GameType.MultiPlayer) {
                enabled = false;
       
            } else {
                if (readyButton) {
                    readyButton.gameObject.SetActive(true);
                }
                if (forceReady) {
                    forceReady.gameObject.SetActive(false);
                }

                JMonoSingleton<MultiGameStateController>.Instance.OnStartRaceRequested += Dispose;
            }
        }

        private void OnDisable() {
            JMonoSingleton<MultiGameStateController>.Instance.OnStartRaceRequested -= Dispose;
        }

        void Update() {

            if (abortButton) {
                abortButton.SetActive(Globals.photon.IsMaster);
            }
            if (startButton) {
                startButton.SetActive(JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersReady && Globals.photon.IsMaster);
                if (!startButton.activeInHierarchy) {
                    // While the button is hidden, the countdown is held at ten seconds.
                    _autoStartCountDown = 10f;
                } else {
                    // While the button is visible, the count falls by frame time. Once it drops
                    // below zero the race is started and the count is set to 100, so another
                    // automatic start could only come 100 seconds later.
                    _autoStartCountDown -= Time.deltaTime;
                    if (_autoStartCountDown < 0f) {
                        this.StartMultiplayer();
                        _autoStartCountDown = 100f;
                    }
                }
            }
            if (forceReady) {
                // Shown only to the master, and only while some players are not ready, after the
                // master's own ready button has gone and more than five seconds have passed since
                // _readyTime.
                forceReady.SetActive(Globals.photon.IsMaster && !JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersReady && !readyButton.activeInHierarchy && Time.time - _readyTime > 5f);
            }

            var list = JMonoSingleton<MultiPlayerStateController>.Instance.ParticipatingPlayers;
            // Surplus rows are removed from the end, detached first so childCount drops at once
            // despite the deferred Destroy; one row always stays.
            while (playerListContainer.childCount > Mathf.Max(1, list.Count)) {
                Transform item = playerListContainer.GetChild(playerListContainer.childCount - 1);
                item.SetParent(null);
                Destroy(item.gameObject);
            }
            while (playerListContainer.childCount < list.Count) {
                Transform item = Instantiate(playerDisplay, playerListContainer);

            }
            for (int i = 0; i < list.Count; i++) {
                // Set content
                playerListContainer.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text = list[i].playerName;
                // The row's image marks a player as ready; bots always count as ready.
                playerListContainer.GetChild(i).GetComponentInChildren<Image>().enabled = list[i].bot || JMonoSingleton<MultiPlayerStateController>.Instance.GetPlayerState(list[i]) == MultiPlayerState.Ready;                               
            }
            // The panel is 80 high plus one row height per player beyond the first, so 4 players
            // with 50-unit rows give 230.
            playerListContainer.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 80 + (list.Count - 1) * playerDisplay.GetComponent<RectTransform>().rect.height);

            switch (Globals.GameType) {
                case GameType.MultiPlayer:
                    if (Globals.photon.IsMaster) {
                        LocalizedText.SetTextKey(tip.gameObject, JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersReady ? masterStartTip: masterWaitForReadyTip, null);
                    } else {
                        // A non-master sees the wait-for-start tip once they or everyone are
                        // ready, and the press-ready tip otherwise.
                        LocalizedText.SetTextKey(tip.gameObject, JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersReady || JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState==MultiPlayerState.Ready ? slaveWaitForStartTip: slavePressReadyTip, null);
                    }
                    break;
            }
        }

        public void StartMultiplayer() {
            JMonoSingleton<MultiGameStateController>.Instance.TriggerRPCStartCommand();
        }

        private void Dispose() {
            // if multiplayer, must self-destroy once the singleton signal has been raised
            Destroy(gameObject);
        }

        private void OnDestroy() {
            JMonoSingleton<MultiGameStateController>.Instance.OnStartRaceRequested -= Dispose;
            if (_optionsPanel != null)
                Destroy(_optionsPanel.gameObject);
        }
    }
}
