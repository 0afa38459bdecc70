/*
 * Shows a localized lap counter on a TextMeshPro or legacy Text component on the same object and
 * updates it from the main bike's new-lap event. The counter is hidden in MineAttack mode. Without
 * a main bike, the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meltetor.UI;

public class DashBoardLapCount : MonoBehaviour
{
    private TextMeshProUGUI _lapCounter;
    private Text _t;
    private string _lapCounterLocalized;

    private void OnEnable()
    {
        if (!Globals.MainBike)
        {
            enabled = false;
            return;
        }
        _lapCounter = GetComponent<TextMeshProUGUI>();
        _t = GetComponent<Text>();

        if(Globals.GameMode != GameMode.MineAttack)
        {
            if (_lapCounter)
                _lapCounter.enabled = true;
            if (_t)
                _t.enabled = true;
            Globals.MainBike.progress.OnNewLap += UpdateLapCount;
            _lapCounterLocalized = LocalizationManager.Instance.Get("dashboard.LAP");
            if (Globals.GameContext.lapCount > 100)
            {
                // With more than 100 laps, the template is cut at its last '/', which drops
                // everything from that character on.
                _lapCounterLocalized = _lapCounterLocalized.Substring(0, _lapCounterLocalized.LastIndexOf('/'));
            }
        }else
        {
            if (_lapCounter)
                _lapCounter.enabled = false;
            if (_t)
                _t.enabled = false;
        }
    }

    private void OnDisable()
    {
        // This unsubscribe pairs with the subscription in OnEnable, so re-enabling does not add a
        // second handler.
        if (Globals.MainBike)
            Globals.MainBike.progress.OnNewLap -= UpdateLapCount;
    }

    private void UpdateLapCount(int lapIndex, int lapCount)
    {
        // '*' becomes the current lap, lapIndex + 1 clamped to 1..lapCount, and '$' becomes the
        // total. For example, lapIndex 4 with 3 laps still shows lap 3.
        var t = _lapCounterLocalized.Replace("*", Mathf.Clamp(lapIndex + 1, 1, lapCount).ToString()).Replace("$", lapCount.ToString());
        if (_lapCounter)
            _lapCounter.text = t;
        if (_t)
            _t.text = t;
    }
}
