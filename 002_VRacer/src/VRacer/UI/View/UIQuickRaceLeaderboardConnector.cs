/*
 * Keeps the leaderboard in sync with the selected track and the time-trial gear setting. OnEnable
 * subscribes to both properties, with a null _ctrl meaning not yet subscribed, and asks for the
 * board at the end of the frame. OnDisable clears the rows and unsubscribes.
 */
using System.Collections;
using UnityEngine;


namespace VRacer.UI.View {

    /// <summary>
    /// Simple script which connects a leaderboard to the quick race track selection
    /// </summary>
    public class UIQuickRaceLeaderboardConnector : MonoBehaviour {

        private UISimpleLeaderboardController _controller;

        private PropertyController _ctrl;
        private PropertyController<int> _gearSettings;

        private void GetProperty() {
             _gearSettings = JMonoSingleton<LocalSettingsManager>.Instance.Settings.timeTrialGearSettings;
            
            // Get the current track
            _ctrl = JMonoSingleton<UICoreController>.Instance.selectedTrack;
            _ctrl.OnValueChanged += OnTrackSelectionChanged;
            _gearSettings.OnValueChanged += OnGearSettingsChanged;
        }

        private void Awake() {
            _controller = GetComponent<UISimpleLeaderboardController>();
        }

        private void OnEnable() {
            if (_ctrl == null) {
                GetProperty();
            }
            StartCoroutine(DelayedRequest());
        }

        private IEnumerator DelayedRequest() {
            yield return Globals.waitForEndOfFrame;
            OnTrackSelectionChanged(_ctrl.Value);
        }

        private void OnDisable() {
            _controller.Clear();
            if (_ctrl !=null) {
                _gearSettings.OnValueChanged -= OnGearSettingsChanged;                
                _ctrl.OnValueChanged -= OnTrackSelectionChanged;
            }
            // Resetting _ctrl makes the next OnEnable subscribe again.
            _ctrl = null;
        }

        private void OnGearSettingsChanged(int v) {
            // In time trial, the new gear index is also copied into the game context before the
            // board is requested again.
            if (Globals.GameMode == GameMode.TimeTrial) {
                Globals.GameContext.gearSettingsIndex = _gearSettings.Value;
            }
            // refresh
            OnTrackSelectionChanged(_ctrl.Value);
        }
        private void OnTrackSelectionChanged(object value) {
            // request the leaderboard
            var mode = Globals.GameMode == GameMode.TimeTrial ? LeaderboardMode.Time : LeaderboardMode.Score;
            // Rows are cleared first, so entries of the previous track are gone while the reply is
            // pending.
            _controller.Clear();
            // A value that is not a string reaches GetLeaderBoardTrackId as null.
            JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard.ReadLeaderboard(JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoardTrackId(value as string), false, mode, 10, x => {                
                _controller.Display(x, JMonoSingleton<LeaderBoardService>.Instance.LeaderBoard);
            });
        }


    }
}
