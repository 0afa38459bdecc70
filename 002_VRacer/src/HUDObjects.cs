/*
 * Hands the HUD elements to the main bike's pickup controller, then waits until this object sits
 * under the bike's transform before showing the canvas and helmet. Awake hides both. ShowHelmet
 * only acts once Start has set _ready, and from then on it follows the helmet setting. OnDestroy
 * unsubscribes only if Start reached the subscription and the settings manager still exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HUDObjects : MonoBehaviour
{
	public GameObject shield;

	public GameObject canvas;

	public GameObject helmet;

	public Image hudWeaponIcon;

	public Text hudAmmoCounter;

	public GameObject hudLaserTarget;

	private bool _ready;

	private void Awake()
	{
		helmet.SetActive(value: false);
		canvas.SetActive(value: false);
	}

	private void OnEnable()
	{
		ShowHelmet();
	}

	private IEnumerator Start()
	{
		shield.SetActive(value: false);
		// The references are assigned before the wait, so the controller gets them while the HUD
		// is still hidden.
		BikePickupController pickupController = Globals.MainBike.GetComponent<BikePickupController>();
		pickupController.shieldActive = shield;
		pickupController.hudWeaponIcon = hudWeaponIcon;
		pickupController.hudAmmoCounter = hudAmmoCounter;
		pickupController.hudLaserTarget = hudLaserTarget;
		while (!base.transform.IsChildOf(Globals.MainBike.transform))
		{
			yield return Globals.waitForEndOfFrame;
		}
		canvas.SetActive(value: true);
		helmet.SetActive(value: true);
		_ready = true;
		JMonoSingleton<LocalSettingsManager>.Instance.Settings.helmet.OnValueChanged += OnHelmetChanged;
		ShowHelmet();
	}

	private void OnHelmetChanged(bool value)
	{
		ShowHelmet();
	}

	private void OnDestroy()
	{
		if (_ready && JMonoSingleton<LocalSettingsManager>.Exists)
		{
			JMonoSingleton<LocalSettingsManager>.Instance.Settings.helmet.OnValueChanged -= OnHelmetChanged;
		}
	}

	private void ShowHelmet()
	{
		if (_ready)
		{
			helmet.SetActive(JMonoSingleton<LocalSettingsManager>.Instance.Settings.helmet.Value);
		}
	}
}
