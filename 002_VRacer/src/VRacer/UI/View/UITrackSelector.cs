/*
 * Builds the planet tabs and the track list of the selection screen in the shared main panel and
 * writes the user's choices to selectedPlanet and selectedTrack. OnEnable creates one tab per
 * category and defaults to the first planet and track when none is chosen. SelectPlanet, the tab
 * handler, rebuilds the track list with lock states and may reset a locked selection. In a
 * networked room, Update lets only the master change selections and makes other clients' toggles
 * follow the shared values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UITrackSelector : JMonoBehaviour
	{
		public UITrackToggle trackToggle;

		public GameObject playButton;

		public UIGoldMedalCounter medalCounter;

		private List<string> _planets;

		private List<TrackDesc> _tracks;

		private List<Toggle> _planetToggles = new List<Toggle>();

		private List<Toggle> _trackToggles = new List<Toggle>();

		private void Awake()
		{
			_planets = Globals.TrackDescData.GetCategories();
		}

		private void OnEnable()
		{
			// The medal counter appears only outside FreeForAll and outside multiplayer.
			if (Globals.GameMode != GameMode.FreeForAll && Globals.GameType != GameType.MultiPlayer)
			{
				medalCounter.gameObject.SetActive(value: true);
			}
			_trackToggles.Clear();
			_planetToggles.Clear();
			JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
			// With no planet chosen yet, the first category and its first track become the
			// defaults.
			if (string.IsNullOrEmpty(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string))
			{
				JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value = _planets[0];
				_tracks = Globals.TrackDescData.GetTracksPerCategory(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string);
				JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = _tracks[0].id;
			}
			_planetToggles.Clear();
			for (int i = 0; i < _planets.Count; i++)
			{
				// AddTab receives SelectPlanet as its handler, and the tab of the current planet
				// is switched on.
				Toggle toggle = JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab(_planets[i], SelectPlanet);
				if (JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string == _planets[i])
				{
					toggle.isOn = true;
				}
				_planetToggles.Add(toggle);
			}
		}

		private void OnDisable()
		{
			medalCounter.gameObject.SetActive(value: false);
		}

		private void Update()
		{
			if (!Globals.photon.IsInGameRoom)
			{
				return;
			}
			bool isMaster = Globals.photon.IsMaster;
			foreach (Toggle planetToggle in _planetToggles)
			{
				planetToggle.interactable = isMaster;
			}
			foreach (Toggle trackToggle in _trackToggles)
			{
				trackToggle.interactable = isMaster;
			}
			if (isMaster)
			{
				return;
			}
			// Syncing waits until a tab exists for every planet.
			if (_planetToggles.Count != _planets.Count)
			{
				return;
			}
			string selectedId = JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string;
			for (int i = 0; i < _planets.Count; i++)
			{
				if (!(selectedId != _planets[i]))
				{
					// Turning the planet tab on returns early, so track toggles are synced on a
					// later frame, once their count matches _tracks.
					if (!_planetToggles[i].isOn)
					{
						_planetToggles[i].isOn = true;
						return;
					}
					break;
				}
			}
			if (_trackToggles.Count != _tracks.Count)
			{
				return;
			}
			selectedId = JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string;
			for (int j = 0; j < _trackToggles.Count; j++)
			{
				if (!(selectedId != _tracks[j].id))
				{
					if (!_trackToggles[j].isOn)
					{
						_trackToggles[j].isOn = true;
					}
					break;
				}
			}
		}

		private void SelectPlanet(int index)
		{
			JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value = _planets[index];
			JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
			_tracks = Globals.TrackDescData.GetTracksPerCategory(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string);
			string selectedTrackId = JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string;
			List<int> list = JMonoSingleton<UnlockManager>.Instance.UnlockedTracks();
			// Starts at 1 because the first track is the fallback: if the selected track is on
			// this planet and locked, the selection returns to the first track. With ids 4, 5, 6
			// and unlocked [4, 5], a selected 6 becomes 4.
			for (int i = 1; i < _tracks.Count; i++)
			{
				if (_tracks[i].id == selectedTrackId && !list.Contains(int.Parse(_tracks[i].id)))
				{
					JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = _tracks[0].id;
				}
			}
			bool anyUnlocked = false;
			_trackToggles.Clear();
			for (int j = 0; j < _tracks.Count; j++)
			{
				UITrackToggle component = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(trackToggle.transform).GetComponent<UITrackToggle>();
				// Track ids must parse as integers, since int.Parse throws otherwise; unlock state
				// is compared by number.
				bool unlocked = list.Contains(int.Parse(_tracks[j].id));
				anyUnlocked |= unlocked;
				// Each toggle is given the previous track's name for its lock tip, and the first
				// track gets an empty string. In the example above, track 6 names track 5.
				component.Init(_tracks[j], unlocked, (j <= 0) ? "" : _tracks[j - 1].name);
				_trackToggles.Add(component.GetComponent<Toggle>());
			}
			// Play needs at least one unlocked track and is hidden in multiplayer.
			playButton.SetActive(anyUnlocked && Globals.GameType != GameType.MultiPlayer);
		}

		public void Clear()
		{
			JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
			JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
		}
	}
}
