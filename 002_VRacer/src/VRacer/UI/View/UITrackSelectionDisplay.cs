/*
 * Keeps a planet system, a planet description and a track description in step with the shared
 * selectedPlanet and selectedTrack values. A track change moves the planet selection to the
 * track's category when they differ. A planet change picks that planet's first track if the
 * current one belongs elsewhere, then selects the planet and turns it to the track's coordinates.
 * The track description is filled only once the rotation to the track completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UITrackSelectionDisplay : JMonoBehaviour
	{
		public PlanetSystem planetSystem;

		public UIPlanetDescription planetDescription;

		public UITrackDescription trackDescription;

		/// <summary>
		/// Category names; a planet's index here is the index passed to PlanetSystem.SelectPlanet.
		/// </summary>
		private List<string> _planets;

		private bool _ready;

		/// <summary>
		/// Last track id handled by OnSelectedTrackChanged, so repeated notifications for the same
		/// id are ignored.
		/// </summary>
		private string _selectedTrack;

		/// <summary>
		/// Runs as a coroutine: it subscribes and clears both descriptions, then waits for the end
		/// of a frame before applying an already selected planet.
		/// </summary>
		private IEnumerator Start()
		{
			_planets = Globals.TrackDescData.GetCategories();
			JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged += OnSelectedTrackChanged;
			JMonoSingleton<UICoreController>.Instance.selectedPlanet.OnValueChanged += OnPlanetChanged;
			if ((bool)planetDescription)
			{
				planetDescription.Dispose();
			}
			if ((bool)trackDescription)
			{
				trackDescription.Dispose();
			}
			yield return Globals.waitForEndOfFrame;
			_ready = true;
			if (!string.IsNullOrEmpty(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string))
			{
				OnPlanetChanged(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value);
			}
		}

		private void OnEnable()
		{
			// Reapplies the current track on each enable; the _selectedTrack check makes this do
			// nothing when the track is unchanged.
			OnSelectedTrackChanged(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string);
		}

		private void OnDestroy()
		{
			if (!JMonoSingleton<UICoreController>.Exists) return;
			JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged -= OnSelectedTrackChanged;
			JMonoSingleton<UICoreController>.Instance.selectedPlanet.OnValueChanged -= OnPlanetChanged;
		}

		private void OnSelectedTrackChanged(object x)
		{
			string text = x as string;
			if (string.IsNullOrEmpty(text) || _selectedTrack == text)
			{
				return;
			}
			_selectedTrack = text;
			string categoryForTrack = Globals.TrackDescData.GetCategoryForTrack(x as string);
			if (categoryForTrack != null)
			{
				// When the track's planet is already selected, only the track location needs
				// updating; otherwise setting selectedPlanet leaves the rest to OnPlanetChanged.
				if (JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string == categoryForTrack)
				{
					if ((bool)trackDescription)
					{
						ShowTrackLocationOnPlanet(Globals.TrackDescData.GetTrackById(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string));
					}
				}
				else
				{
					JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value = categoryForTrack;
				}
			}
		}

		private void OnPlanetChanged(object x)
		{
			// Picks the planet's first track when no track is selected or the selected one lies on
			// another planet. For example, switching to a planet with tracks A and B while C is
			// selected makes A the track.
			if (JMonoSingleton<UICoreController>.Instance.selectedTrack.Value == null || Globals.TrackDescData.GetCategoryForTrack(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string) != x as string)
			{
				string text = JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string;
				if (!string.IsNullOrEmpty(text))
				{
					string id = Globals.TrackDescData.GetTracksPerCategory(text)[0].id;
					JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = id;
				}
			}
			if (!(planetSystem != null))
			{
				return;
			}
			for (int i = 0; i < _planets.Count; i++)
			{
				if (_planets[i] == x as string)
				{
					if ((bool)planetDescription)
					{
						planetDescription.Dispose();
					}
					if ((bool)trackDescription)
					{
						trackDescription.Dispose();
					}
					// Both descriptions are cleared before SelectPlanet, which is given
					// RefreshPlanetDescription to refill them.
					planetSystem.SelectPlanet(i, RefreshPlanetDescription);
					TrackDesc trackById = Globals.TrackDescData.GetTrackById(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string);
					planetSystem.GetComponent<PlanetRotate>().Init(trackById.latitude, trackById.longitude);
				}
			}
		}

		private void RefreshPlanetDescription()
		{
			if ((bool)planetDescription)
			{
				planetDescription.Init(JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value as string);
			}
			if ((bool)trackDescription)
			{
				ShowTrackLocationOnPlanet(Globals.TrackDescData.GetTrackById(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string));
			}
		}

		private void ShowTrackLocationOnPlanet(TrackDesc desc)
		{
			trackDescription.Dispose();
			// Nothing is shown while the planet system is in progress or the track is unknown.
			// Otherwise the planet turns with slow set to false, and the description is filled in
			// the completion delegate.
			if (!planetSystem.InProgress && desc != null)
			{
				planetSystem.GetComponent<PlanetRotate>().Init(desc.latitude, desc.longitude, slow: false, delegate
				{
					trackDescription.Init(desc.name, desc.difficulty.ToString(), desc.comfort.ToString(), desc.latitude, desc.longitude);
				});
			}
		}
	}
}
