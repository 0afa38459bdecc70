/*
 * Collects the main bike's telemetry and race state into named string and float properties that
 * dashboard widgets look up by enum type and follow through their change events. LateUpdate
 * refreshes them every third frame from the bike's Gears component, OpponentManager and
 * TimeManager. While TutorialBlink is on, that refresh is skipped and tweens drive the two leaning
 * properties instead.
 */
using UnityEngine;
using UnityEngine.UI;

using Meltetor.UI;

using TMPro;
using DG.Tweening;

public class DashBoardController : MonoBehaviour
{
	public enum DashBoardStringType
	{
		Speed,
		Gear,
		Timer,
		Class,
		Rank,
		RPM,
		RacerCount,
	}

	public enum DashBoardGradientType
	{
		RPM,
		ForwardLeaning,
		SideLeaning,
		Gear,
		Speed,
	}

    public Gears _gears;
	/// <summary>
	/// Fetches Gears from the main bike on first read and caches it, so once LateUpdate has checked
	/// it the rest of that method can use _gears directly.
	/// </summary>
	public Gears Gears
	{
		get
		{
			if (_gears == null)
			{
				_gears = Globals.MainBike.GetComponent<Gears>();
			}
			return _gears;
		}
	}

	public PropertyController pSpeed = new PropertyController(null);
	public PropertyController pGear = new PropertyController(null);
	public PropertyController pTimer = new PropertyController(null);
	public PropertyController pRPMString = new PropertyController(null);
	public PropertyControllerFloat pLeaning = new PropertyControllerFloat(0);
	public PropertyControllerFloat pSideLeaning = new PropertyControllerFloat(0);
	public PropertyControllerFloat pRPM = new PropertyControllerFloat(0);
	public PropertyControllerFloat pGearGradient = new PropertyControllerFloat(0);
	public PropertyControllerFloat pSpeedGradient = new PropertyControllerFloat(0);
	public PropertyController pRank = new PropertyController(null);
	public PropertyController pRacerCount = new PropertyController(null);
	public PropertyController pClass = new PropertyController("250cc");

    private bool _tutorialBlink;
    private Sequence _blink;
    private Sequence _blink2;
	public bool TutorialBlink
	{
		get
		{
			return _tutorialBlink;
		}
		set
		{
			if (_tutorialBlink != value)
			{
				_tutorialBlink = value;
				// Starting the blink builds two looping sequences, each repeated 100 times.
				// Forward leaning rises to 1 in 0.2 s and falls to 0 in 0.5 s, so one loop takes
				// 0.7 s. Side leaning swings to 1, then to -1, back to 0 and pauses, so one loop
				// takes 1.5 s.
				if (value)
				{
					_blink = DOTween.Sequence();
					_blink.Append(DOTween.To(() => pLeaning.Value, x => pLeaning.Value = x, 1, 0.2f));
					_blink.Append(DOTween.To(() => pLeaning.Value, x => pLeaning.Value = x, 0, 0.5f));
					_blink.SetLoops(100);

					_blink2 = DOTween.Sequence();
					_blink2.Append(DOTween.To(() => pSideLeaning.Value, x => pSideLeaning.Value = x, 1, 0.25f));
					_blink2.Append(DOTween.To(() => pSideLeaning.Value, x => pSideLeaning.Value = x, -1, 0.5f));
					_blink2.Append(DOTween.To(() => pSideLeaning.Value, x => pSideLeaning.Value = x, 0, 0.25f));
					_blink2.AppendInterval(0.5f);
					_blink2.SetLoops(100);
				}
				else
				{
					// Stopping the blink kills both sequences, and the next refresh writes live
					// values again.
					_blink2.Kill();
					_blink.Kill();
				}
			}
		}
	}
	/// <summary>
	/// These hold the last published values and start at -1, so the first refresh always differs
	/// from them and publishes gear, rank and racer count.
	/// </summary>
	private int _speedClass = -1;
	private int _gear = -1;
	private int _rank = -1;
	private int _racerCount = -1;
	private int count;
    private LocalSettings _settings;

	public PropertyController GetStringProperty(DashBoardStringType t)
	{
		switch (t)
		{
			case DashBoardStringType.Gear: return pGear;
			case DashBoardStringType.Speed: return pSpeed;
			case DashBoardStringType.Timer: return pTimer;
			case DashBoardStringType.Rank: return pRank;
			case DashBoardStringType.RacerCount: return pRacerCount;
			case DashBoardStringType.RPM: return pRPMString;
			case DashBoardStringType.Class: return pClass;
		}
		// An enum value without a case gets null.
		return null;
	}

	public PropertyControllerFloat GetFloatProperty(DashBoardGradientType t)
	{
		switch (t)
		{
			case DashBoardGradientType.RPM: return pRPM;
			case DashBoardGradientType.ForwardLeaning: return pLeaning;
			case DashBoardGradientType.SideLeaning: return pSideLeaning;
			case DashBoardGradientType.Gear: return pGearGradient;
			case DashBoardGradientType.Speed: return pSpeedGradient;
		}
		return null;
	}

	void LateUpdate()
	{
		// Nothing refreshes until a TimeManager exists. Settings are fetched once and then reused
		// for speed unit conversion.
		if (!TimeManager.Exists) return;
        if (_settings == null) _settings = LocalSettingsManager.Instance.Settings;
        
		// Throttle: count reaches 1 and 2 and returns, and on 3 it resets and refreshes, so
		// properties update every third frame.
		count++;
		if (count < 3) return;
		count = 0;

		if (Gears != null && !_tutorialBlink)
		{
			pSpeed.Value = Mathf.FloorToInt(_settings.ConvertSpeed(_gears.CurrentSpeed)).ToString();
			pRPMString.Value = Mathf.FloorToInt(_gears.EngineRPM).ToString();
			// Gear, rank and racer count are assigned only when they change. Speed, RPM, timer and
			// the gradients are assigned on every refresh.
			if (_gear != _gears.CurrentGear)
			{
				_gear = _gears.CurrentGear;
				pGear.Value = _gears.CurrentGear;
			}

			if (Globals.raceStarted && _rank != OpponentManager.Instance.GetPlayerRank())
			{
				_rank = OpponentManager.Instance.GetPlayerRank();
				pRank.Value = _rank;
			}

			if (Globals.raceStarted && _racerCount != OpponentManager.Instance.RaceOpponentActualCount)
			{
				_racerCount = OpponentManager.Instance.RaceOpponentActualCount;
				// The racer count is shown only with more than one racer, and only in multiplayer
				// or in Combat, Eliminator or FreeForAll modes. Otherwise an empty string is
				// published.
				pRacerCount.Value = _racerCount > 1 && (Globals.GameType == GameType.MultiPlayer || Globals.GameMode == GameMode.Combat || Globals.GameMode == GameMode.Eliminator || Globals.GameMode == GameMode.FreeForAll) ? _racerCount.ToString() : "";
			}

			// Once the bike has finished, its recorded final time replaces the running clock.
			pTimer.Value = Globals.MainBike.progress.Finished ? Timer.Display(Globals.MainBike.progress.FinalTime) : TimeManager.Instance.CurrentOrFinalTimeDisplay;

            pLeaning.Value = Globals.MainBike.Gears.AccelerationForHeadUpDisplay;
            pSideLeaning.Value = Globals.MainBike.SideLeaningRaw;
            pRPM.Value = _gears.NormalizedEngineRPM;
            // The gear is divided by 6 for its gradient, so gear 3 gives 0.5.
            pGearGradient.Value = _gears.CurrentGear / 6f;
            pSpeedGradient.Value = _gears.NormalizedSpeed;

			pClass.Value = Globals.MainBike.Gears.gearSettings.desc;
		}
	}
}
