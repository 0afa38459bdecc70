/*
 * Shows one track in the selection list with its label, deferred thumbnail, progress lock,
 * purchase lock and best-rank medal, and writes selectedTrack when its toggle turns on. Init sets
 * everything up and subscribes to game-context, purchase and neon-style events, and OnDestroy
 * removes those subscriptions.
 */
using Meltetor;
using Meltetor.UI;
using Meltetor.UI.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UITrackToggle : JMonoBehaviour
	{
		public TextMeshProUGUI label;

		public RawImage img;

		private TrackDesc _desc;

		private int _loadFrameCount = -1;

		public GameObject locker;

		public Image medal;

		public GameObject iapLock;

		public Sprite[] medals;

		public TextMeshProUGUI lockerTip;

		public TextMeshProUGUI iapLockerTip;

		public Image selectionFrame;

		private bool _unlocked;

		private Toggle toggle;

		public void Init(TrackDesc desc, bool unlocked, string previousTrackName)
		{
			_unlocked = unlocked;
			_desc = desc;
			RefreshMedal();
			// The medal is refreshed now and again whenever the game context changes.
			Globals.OnGameContextChanged += RefreshMedal;
			if ((bool)locker)
			{
				locker.SetActive(!_unlocked);
			}
			iapLock.SetActive(value: false);
			CheckIAP(IAPId.FreeVersion);
			JServices.Get<IIAPChecker>().OnPurchase += CheckIAP;
			if (!_unlocked && (bool)lockerTip)
			{
				// The "*" in the localized tip is replaced by the previous track's name;
				// OnClickLocked later shows this same text.
				lockerTip.text = JMonoSingleton<LocalizationManager>.Instance.Get("ui.track locked tip", null).Replace("*", previousTrackName);
			}
			label.text = "|" + desc.name;
			toggle = GetComponent<Toggle>();
			if ((bool)toggle)
			{
				// The initial isOn is set before the listener is added, so preselecting this item
				// does not write selectedTrack again.
				if (JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string == _desc.id)
				{
					toggle.isOn = true;
				}
				toggle.onValueChanged.AddListener(delegate(bool x)
				{
					if ((bool)selectionFrame)
					{
						selectionFrame.enabled = x;
					}
					if (x)
					{
						JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = _desc.id;
					}
				});
				if ((bool)selectionFrame)
				{
					selectionFrame.enabled = toggle.isOn;
				}
			}
			img.enabled = false;
			// Defers the thumbnail: Update counts 2 down and loads it on the second Update after
			// Init, then follows neon-style changes.
			_loadFrameCount = 2;
		}

		private void CheckIAP(IAPId item)
		{
			if (_unlocked)
			{
				// Only unlocked tracks can show the purchase lock, which appears when nothing of
				// the track's purchase item has been bought; its tip names the entry's label.
				iapLock.SetActive(JServices.Get<IIAPChecker>().PurchasedCount(_desc.iap, out var entry) == 0);
				if (iapLock.activeInHierarchy)
				{
					iapLockerTip.text = JMonoSingleton<LocalizationManager>.Instance.Get("iap.trackWarning", null).Replace("*", entry.Label);
				}
			}
		}

		private void Update()
		{
			if (_loadFrameCount > 0)
			{
				_loadFrameCount--;
				if (_loadFrameCount == 0)
				{
					RefreshThumb();
					Globals.OnNeonChanged += RefreshThumb;
				}
			}
		}

		private void RefreshMedal()
		{
			if ((bool)medal && base.gameObject.activeInHierarchy)
			{
				RaceEntryFilter raceEntryFilter = Globals.GameContext.Filter();
				raceEntryFilter.track = int.Parse(_desc.id);
				int rank = Globals.Profile.Stats.GetRank(raceEntryFilter);
				// Ranks 1 to 3 pick medals[0] to medals[2], so rank 2 shows medals[1]; any other
				// rank hides the medal.
				medal.gameObject.SetActive(rank >= 1 && rank <= 3);
				if (medal.gameObject.activeInHierarchy)
				{
					medal.sprite = medals[rank - 1];
				}
			}
		}

		private void RefreshThumb()
		{
			img.texture = _desc.LoadThumbnail(Globals.UseNeonStyle);
			img.enabled = true;
		}

		private void OnDestroy()
		{
			if (JServices.Exists<IIAPChecker>())
			{
				JServices.Get<IIAPChecker>().OnPurchase -= CheckIAP;
			}
			Globals.OnGameContextChanged -= RefreshMedal;
			Globals.OnNeonChanged -= RefreshThumb;
		}

		public void OnClickLocked()
		{
			string message = lockerTip.text;
			PopupContext popupContext = new PopupContext("lockedTitle", message, PopupContext.Mode.Confirm);
			// The message is already localized text, so localization is skipped.
			popupContext.skipLocalization = true;
			JMonoSingleton<LobbyManager>.Instance.DisplayPopup(popupContext);
		}

		public void OnClickIAPLocked()
		{
			JMonoSingleton<LobbyManager>.Instance.DisplayDemoPopup(new PopupContext("openStoreTitle", "openStoreDesc", PopupContext.Mode.Confirm));
		}
	}
}
