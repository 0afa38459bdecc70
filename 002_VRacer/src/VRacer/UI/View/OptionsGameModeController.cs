/*
 * Binds the single-player game-mode option widgets to the shared LocalSettings properties and
 * pushes changes into Globals.GameContext. Start wires handlers before binding the sliders, so a
 * setting the player changes updates the context and calls Globals.NotifyGameContextChanged. The
 * three gear-setting properties share one _previousValue. Each records its old value just before a
 * change. If CheckEngineLocked rejects the new value, the handler writes the old value back.
 * Several sliders bind to the same property: the combat difficulty array shares
 * quickRaceAiDifficulty, and the time-trial and weekly ghost sliders share ghosts.
 */
using System.Collections.Generic;
using Meltetor.UI;
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View {

    public class OptionsGameModeController : OptionsPropertyController {

    #region Variables

	    public ComboSliderController timeTrialGhostCount;
	    public ComboSliderController timeTrialEngine;

	    public ComboSliderController combatLapCount;
	    public ComboSliderController[] combatDifficulty;

        public ComboSliderController freeLapCount;
	    public ComboSliderController freeOpponentCount;
        public ComboSliderController freeDifficulty;
	    public ComboSliderController freeWeapons;
	    public ComboSliderController freeTurbo;
	    public ComboSliderController freeEngine;

	    public ComboSliderController combatEngine;

	    public ComboSliderController weeklyGhostCount;

	    public Toggle trackEditorNeonToggle;
	    public GameObject freeRideOptions;

	    #region Gear settings lock management

	    /// <summary>
	    /// Holds the value a gear-setting property had just before its current change, so a locked
	    /// engine choice can be reverted. It is shared by the free, combat and time-trial gear
	    /// settings, and each OnValueWillChange overwrites it.
	    /// </summary>
	    private int _previousValue;

	    #endregion

    #endregion

    #region Unity methods

	    void Start()
	    {
	        // Defaults
            freeRideOptions.SetActive(false);
		    LocalSettings settings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;

	        // The handlers read the property's current Value rather than the argument x, and each
	        // change raises the context-changed notification after the field is written.
	        settings.quickRaceLength.OnValueChanged += x => Globals.GameContext.lapCount = settings.quickRaceLength.Value;
	        settings.quickRaceLength.OnValueChanged += x => Globals.NotifyGameContextChanged();
            settings.quickRaceAiDifficulty.OnValueChanged += x => Globals.GameContext.difficulty = settings.quickRaceAiDifficulty.Value;
			settings.quickRaceAiDifficulty.OnValueChanged += x => Globals.NotifyGameContextChanged();

		    // OnValueWillChange must fire before OnValueChanged for the revert below to restore
		    // the right value. For example, a change from 0 to 2 stores 0 here, and a locked 2 is
		    // set back to 0.
		    settings.freeRaceGearSettings.OnValueWillChange += x => _previousValue = x;
		    settings.freeRaceGearSettings.OnValueChanged += delegate (int x) {
			    // On a locked value, the handler reverts and returns early, so the game context is
			    // neither updated nor notified for the rejected choice.
			    if(CheckEngineLocked(x)) {
				    settings.freeRaceGearSettings.Value = _previousValue; return;
			    }
			    Globals.GameContext.gearSettingsIndex = settings.freeRaceGearSettings.Value;
			    Globals.NotifyGameContextChanged();
		    };

		    settings.combatGearSettings.OnValueWillChange += x => _previousValue = x;
		    settings.combatGearSettings.OnValueChanged += delegate (int x) {
			    if(CheckEngineLocked(x)) {
				    settings.combatGearSettings.Value = _previousValue; return;
			    }
			    Globals.GameContext.gearSettingsIndex = settings.combatGearSettings.Value;
			    Globals.NotifyGameContextChanged();
		    };

		    settings.timeTrialGearSettings.OnValueWillChange += x => _previousValue = x;
		    settings.timeTrialGearSettings.OnValueChanged += delegate (int x) {
			    if(CheckEngineLocked(x)) {
				    settings.timeTrialGearSettings.Value = _previousValue; return;
			    }
			    Globals.GameContext.gearSettingsIndex = settings.timeTrialGearSettings.Value;
                Globals.GameContext.difficulty = settings.timeTrialGearSettings.Value;
			    Globals.NotifyGameContextChanged();
		    };

        // Bindings Time Trial
	        timeTrialGhostCount.Bind(settings.ghosts, new Vector2Int(0, 5));

	        // The range 0..2 maps the gear index onto three localized labels. The same three
	        // labels are used for the combat and free engine sliders.
	        timeTrialEngine.Bind(settings.timeTrialGearSettings, new Vector2Int(0, 2),
		        LocalizationManager.Instance.Get("options.gearSettings0"), LocalizationManager.Instance.Get("options.gearSettings1"),
                LocalizationManager.Instance.Get("options.gearSettings2")
            );

        // Bindings Combat
            combatLapCount.Bind(settings.quickRaceLength, new List<int>{3,  5, 7});

		    combatEngine.Bind(settings.combatGearSettings, new Vector2Int(0, 2),
			    LocalizationManager.Instance.Get("options.gearSettings0"), LocalizationManager.Instance.Get("options.gearSettings1"),
			    LocalizationManager.Instance.Get("options.gearSettings2")
		    );

		    // Every slider in the array drives the same difficulty property, so moving one updates
		    // the others through the shared binding.
		    foreach(var diff in combatDifficulty) {
                diff.Bind(settings.quickRaceAiDifficulty, new Vector2Int(0, 3),
                    LocalizationManager.Instance.Get("options.settingaidifficulty0"),
                    LocalizationManager.Instance.Get("options.settingaidifficulty1"),
                    LocalizationManager.Instance.Get("options.settingaidifficulty2"),
                    LocalizationManager.Instance.Get("options.settingaidifficulty3")
                );
            }

        // Bindings Free
            freeLapCount.Bind(settings.freeRaceLength, new List<int> { 1, 2, 3, 5, 9, 15 });

	        // The opponent choices are 0, 2, 3 or 5.
	        freeOpponentCount.Bind(settings.freeRaceAiCount, new List<int> {0, 2, 3, 5});

            freeDifficulty.Bind(settings.freeRaceAiDifficulty, new Vector2Int(0, 3),
                LocalizationManager.Instance.Get("options.settingaidifficulty0"),
                LocalizationManager.Instance.Get("options.settingaidifficulty1"),
                LocalizationManager.Instance.Get("options.settingaidifficulty2"),
                LocalizationManager.Instance.Get("options.settingaidifficulty3")
            );

	        freeWeapons.Bind(settings.freeRaceWeapons);
	        freeTurbo.Bind(settings.freeRaceTurbo);

		    freeEngine.Bind(settings.freeRaceGearSettings, new Vector2Int(0, 2),
			    LocalizationManager.Instance.Get("options.gearSettings0"), LocalizationManager.Instance.Get("options.gearSettings1"),
			    LocalizationManager.Instance.Get("options.gearSettings2")
		    );

        // Other bindings
	        weeklyGhostCount.Bind(settings.ghosts, new Vector2Int(0, 5));
	        ToggleBinder.Bind(trackEditorNeonToggle.gameObject, settings.customTrackNeon);
	    }

	    /// <summary>
	    /// Flips visibility based on activeInHierarchy, so if a parent is inactive the toggle
	    /// always activates the panel.
	    /// </summary>
	    public void ToggleFreeRideOptions()
	    {
	        freeRideOptions.SetActive(!freeRideOptions.activeInHierarchy);
        }

	    /// <summary>
	    /// Show "engine is locked" popup if needed
	    /// </summary>
	    private bool CheckEngineLocked(int cc)
	    {
		    if(cc == 0) return false;

		    var lockRank = JMonoSingleton<UnlockManager>.Instance.GetModeUnlockRank(cc == 1 ? "450cc" : "600cc");
		    if(Ranking.GetPlayerRank() >= lockRank) return false;

		    string message = LocalizationManager.Instance.Get("messages.unlockFeature")
			    .Replace("*", lockRank.ToString());
		    var popupContext = new PopupContext("lockedTitle", message, PopupContext.Mode.okOnly);
		    // The message is already localized and filled in above, so the popup is told not to
		    // translate it again.
		    popupContext.skipLocalization = true;
		    JMonoSingleton<LobbyManager>.Instance.DisplayPopup(popupContext);
		    return true;
	    }

	#endregion
    }
}
