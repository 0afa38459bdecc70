/*
 * Draws either the bike's pickup energy or the remaining countdown as a 0..1 level, colored by how
 * high it is. The level can go to an Image fill, a renderer material and a percentage text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DashBoardEnergyTimeBar : MonoBehaviour
{
	public enum Mode
	{
		Energy,
		Timer
	}

	public Mode mode;
	[Header("Targets")]
	public Image energyBar;
	public Renderer energyRenderer;
	public TextMeshProUGUI text;

	[Header("Colors")]
	public Color goodEnergy = Color.green;
	public Color averageEnergy = Color.yellow;
	public Color lowEnergy = Color.red;

	BikePickupController _bike;
	Material _mat;

	float _f;	//previous bar value (when changed from outside, it should refresh)

	void Start()
	{
		if (energyRenderer)
		{
			// The material is copied so that progress and color changes affect this instance only;
			// OnDestroy destroys the copy.
			_mat = Instantiate(energyRenderer.sharedMaterial);
			energyRenderer.sharedMaterial = _mat;
		}
	}

	void OnEnable()
	{
		// -100 is never within 0.01 of a real value, so the first LateUpdate after enabling always
		// redraws.
		_f = -100;
		if (Globals.MainBike == null) enabled = false;
	}

	void OnDestroy()
	{
		Destroy(_mat);
	}

	void LateUpdate()
	{
		// Because && binds before ||, the bar hides in Energy mode when the context turns the
		// energy bar off, or in Timer mode when the countdown is at 0.
		if (mode == Mode.Energy && (Globals.GameContext.ShowEnergyBar == false)
			|| mode == Mode.Timer && TimeManager.Instance.NormalizedCountDownTime == 0)
		{
			Show(false);
			return;
		}

		if (_bike == null)
		{
			_bike = GetComponentInParent<BikePickupController>();
			if (_bike == null)
			{
				_bike = Globals.MainBike.GetComponent<BikePickupController>();
			}
		}

		float f = mode == Mode.Energy ? _bike.Energy : TimeManager.Instance.NormalizedCountDownTime;
		// Changes under 0.01 are skipped.
		if (Mathf.Abs(f - _f) < 0.01f) return;
		_f = f;
		Show(true);
		Color c = goodEnergy;
		// A level of 0.4 is below 0.6 but not below 0.25, so it gets the average color and shows
		// 40%.
		if (f < 0.25f)
		{
			c = lowEnergy;
		}
		else if (f < 0.6f)
		{
			c = averageEnergy;
		}
		if (energyBar)
		{
			energyBar.fillAmount = f;
			energyBar.color = c;
		}
		if (energyRenderer)
		{
			_mat.SetFloat("_Progress", f);
			_mat.SetColor("_Color", c);
		}
		if (text)
		{
			text.text = Mathf.RoundToInt(f * 100) + "%";
		}
	}

	void Show(bool state)
	{
		if (energyBar) energyBar.enabled = state;
		if (text) text.enabled = state;
        if (energyRenderer) energyRenderer.enabled = state;
	}
}
