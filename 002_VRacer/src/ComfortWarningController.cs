/*
 * Fills a child Text label with a localized comfort warning chosen by the comfortLeaning setting.
 * The label and the slider are shown only while the comfort setting equals 2. Both settings'
 * change events are subscribed on enable and unsubscribed on disable, so the UI follows live
 * changes.
 */
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;

public class ComfortWarningController : MonoBehaviour
{
	private Text _label;

	public string mediumComfort = "options.SettingsMediumComfort";

	public string lowComfort = "options.SettingsLowComfort";

	public GameObject slider;

	private void Start()
	{
		_label = GetComponentInChildren<Text>();
		// Unity runs OnEnable before Start, when _label is still null and the subscription is
		// skipped, so it is called again here once the label exists.
		OnEnable();
	}

	/// <summary>
	/// From Start on, subscribes and then applies the current values at once, so the UI is correct
	/// before any change.
	/// </summary>
	private void OnEnable()
	{
		if (_label != null)
		{
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfortLeaning.OnValueChanged += ComfortWarning;
			ComfortWarning(JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfortLeaning.Value);
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfort.OnValueChanged += ShowComfortSlider;
			ShowComfortSlider(JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfort.Value);
		}
	}

	private void OnDisable()
	{
		JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfort.OnValueChanged -= ShowComfortSlider;
		JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfortLeaning.OnValueChanged -= ComfortWarning;
	}

	private void ShowComfortSlider(int v)
	{
		// Both objects are active only for the value 2, so 0 or 1 hides the slider and the warning
		// together.
		slider.SetActive(v == 2);
		_label.gameObject.SetActive(v == 2);
	}

	private void ComfortWarning(float x)
	{
		// Thresholds: 0 or less clears the text, 0.5 falls below 0.7 and gets the medium key, and
		// 0.7 or more gets the low key.
		if (x <= 0f)
		{
			_label.text = "";
		}
		else if (x < 0.7f)
		{
			_label.text = JMonoSingleton<LocalizationManager>.Instance.Get(mediumComfort, null);
		}
		else
		{
			_label.text = JMonoSingleton<LocalizationManager>.Instance.Get(lowComfort, null);
		}
	}
}
