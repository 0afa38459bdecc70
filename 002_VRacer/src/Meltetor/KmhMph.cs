/*
 * Keeps a dashboard label reading "MPH" or "KMH" in step with the local showMphOnDashboard
 * setting. Start subscribes and applies the current value at once, and OnDestroy removes the
 * handler from the settings singleton.
 */
using TMPro;

namespace Meltetor
{
    public class KmhMph : JMonoBehaviour
    {
        public TextMeshProUGUI label;

        void Start()
        {
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard.OnValueChanged += ShowMphOnDashboard_OnValueChanged;
            this.ShowMphOnDashboard_OnValueChanged(JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard.Value);
        }

        private void OnDestroy()
        {
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard.OnValueChanged -= ShowMphOnDashboard_OnValueChanged;
        }

        private void ShowMphOnDashboard_OnValueChanged(bool obj)
        {
            label.text = obj ? "MPH" : "KMH";
        }
    }
}
