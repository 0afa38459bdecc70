/*
 * Builds the weekly challenge panel: Start points each summary controller at a challenge index,
 * counting back from the current challenge. Refresh runs on every enable and on league changes
 * while active. It clears the shared main panel, waits for the frame to end, selects the
 * challenge's track, reloads each summary's entries for the saved league and adds three league
 * toggles made from the template.
 */
using System.Collections;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI;

namespace VRacer.UI.View
{
    public class UIWeeklyChallengeController : JMonoBehaviour
    {
        [UsedImplicitly] public WeeklyChallengeSummaryController[] summary;
        [UsedImplicitly] public UIWeeklyLeagueToggle template;

        public void Start()
        {
            for (int i = 0; i < summary.Length; i++)
            {
                // Slot i shows the challenge i weeks back: with current index 5, three summaries
                // get 5, 4 and 3.
                summary[i].Setup(JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index - i);
            }

            // Every league change while enabled rebuilds the panel through Refresh.
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.OnValueChanged += OnLeagueChanged;
        }

        private void OnLeagueChanged(int x)
        {
            // StartCoroutine needs an active object; when this view is enabled again, OnEnable
            // runs Refresh anyway.
            if (isActiveAndEnabled)
            {
                StartCoroutine(Refresh());
            }
        }

        private void OnDestroy()
        {
            // The Exists check means teardown order does not require the settings manager to
            // outlive this view.
            if (JMonoSingleton<LocalSettingsManager>.Exists)
                JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.OnValueChanged -= OnLeagueChanged;
        }

        private void OnEnable()
        {
            StartCoroutine(Refresh());
        }

        private IEnumerator Refresh()
        {
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
            // New items are only added after this frame ends, once the clear has been done for
            // this frame.
            yield return Globals.waitForEndOfFrame;

            JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = JMonoSingleton<TrackManager>.Instance
                .GetTrackById(JMonoSingleton<WeeklyChallengeManager>.Instance.Context.trackId).id;


            for (int i = 0; i < summary.Length; i++)
            {
                summary[i].ReadEntries(JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value);
            }

            // All three toggles share the same league setting, each holding one league value (0, 1
            // or 2).
            Component obj = JMonoSingleton<UICoreController>.Instance.mainPanel.AddListItem(template.transform);
            obj.GetComponent<UIWeeklyLeagueToggle>()
                .Init(JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague, 0);

            obj = JMonoSingleton<UICoreController>.Instance.mainPanel.AddListItem(template.transform);
            obj.GetComponent<UIWeeklyLeagueToggle>()
                .Init(JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague, 1);

            obj = JMonoSingleton<UICoreController>.Instance.mainPanel.AddListItem(template.transform);
            obj.GetComponent<UIWeeklyLeagueToggle>()
                .Init(JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague, 2);
        }
    }
}
