/*
 * Shows the minimap of the currently selected track under an anchor chosen by game type. It
 * follows selectedTrack through the subscription made in Awake. On each enable it moves under the
 * multiplayer or main anchor, resets its local transform and rebuilds the minimap.
 */
using UnityEngine;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UITrackMinimap : JMonoBehaviour
	{
		[SerializeField]
		private Transform mainMode;

		[SerializeField]
		private Transform multiplayerMode;

		private TrackMinimap _minimap;

		private void Awake()
		{
			JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged += RefreshMinimap;
			RefreshMinimap(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value);
		}

		private void OnDestroy()
		{
			// Unsubscribes only while the UICoreController singleton still exists.
			if (JMonoSingleton<UICoreController>.Exists)
				JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged -= RefreshMinimap;
		}

		private void OnEnable()
		{
			base.transform.parent = ((Globals.GameType == GameType.MultiPlayer) ? multiplayerMode : mainMode);
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
			base.transform.localScale = Vector3.one;
			RefreshMinimap(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value);
		}

		private void RefreshMinimap(object o)
		{
			// Any previous minimap is disposed first; when the id is empty or the track has no
			// minimap prefab, nothing replaces it.
			if ((bool)_minimap)
			{
				_minimap.Dispose();
			}
			string text = o as string;
			if (!string.IsNullOrEmpty(text))
			{
				TrackDesc trackById = Globals.TrackDescData.GetTrackById(text);
				if (trackById != null && trackById.minimap != null)
				{
					GameObject gameObject = Object.Instantiate(trackById.minimap);
					_minimap = gameObject.GetComponent<TrackMinimap>();
					// The new minimap is given this transform and the track's reverse flag.
					_minimap.Init(base.transform, trackById.reverse);
				}
			}
		}
	}
}
