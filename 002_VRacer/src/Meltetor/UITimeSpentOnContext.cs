/*
 * Shows, for quick races, how many times and how long the player has raced in the current game
 * context, refreshing whenever the context changes. Start subscribes and then hides the object,
 * leaving the label empty until a change fills it.
 */
using UnityEngine;
using System;
using TMPro;
using Meltetor.UI;

namespace Meltetor {
public class UITimeSpentOnContext : JMonoBehaviour {
	public TextMeshProUGUI label;
	void Start () {
		Globals.OnGameContextChanged += OnContextChanged;

		gameObject.SetActive(false);
		label.text = "";
	}

	void OnDestroy () {
		Globals.OnGameContextChanged -= OnContextChanged;
	}

	void OnContextChanged () {
			if (Globals.Profile == null) {
				return;
			}

			label.gameObject.SetActive(Globals.GameType == GameType.QuickRace);
			if (Globals.GameType != GameType.QuickRace) {
				return;
			}

			// Builds a filter from the current context so stats count only matching races.
			RaceEntryFilter t = new RaceEntryFilter (new RaceEntry (Globals.GameContext));

			int count, time;
			Globals.Profile.Stats.TimeSpentOnContext (t, out count, out time);
			label.gameObject.SetActive (count > 0);

			string template = JMonoSingleton<LocalizationManager>.Instance.Get ("menu.timeSpent");
			// The text is rewritten only for counts above 1; with exactly 1 the label is shown but
			// keeps its previous text.
			if (count > 1) {
				label.text = template.Replace ("$count", count.ToString ()).Replace ("$time", Timer.Display (time));
			}
	}
}

}
