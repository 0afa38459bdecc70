/*
 * Shows the current weekly challenge summary on the main screen. Start binds the sibling summary
 * controller to the current challenge index, and each enable reloads its entries for the saved
 * league after the frame ends.
 */
using System.Collections;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI;

namespace VRacer.UI.View
{
    /// <summary>
    /// The required component guarantees that GetComponent in Start finds a summary controller.
    /// </summary>
    [RequireComponent(typeof(WeeklyChallengeSummaryController))]
    public class UIWeeklyOnMainScreenController : MonoBehaviour
    {
        private WeeklyChallengeSummaryController summaryController;

        private void Start()
        {
            summaryController = GetComponent<WeeklyChallengeSummaryController>();
            summaryController.Setup(JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index);
        }

        private void OnEnable()
        {
            StartCoroutine(Refresh());
        }

        private IEnumerator Refresh()
        {
            yield return Globals.waitForEndOfFrame;

            // Skips the read if Start has not yet cached the controller.
            if (summaryController != null)
            {
                summaryController.ReadEntries(JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value);
            }
        }
    }
}
