/*
 * Sets up one career entry in the career list. Init shows the career's image and texts. A
 * coming-soon career is greyed out and left without a click handler. Any other career is unlocked
 * when it is first in Globals.CareerList or when the career before it reports
 * ChampionShipUnlockNext. A click writes the career uid into the property and pushes the first
 * child state of the "ui" state machine.
 */
using UnityEngine;
using TMPro;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.UI.Interface;
using VRacer.DataModel;

namespace VRacer.UI.View
{

	public class UICareerToggle : MonoBehaviour
	{
		public LockByRank lockRank;
		public GameObject iapLock;
		public TextMeshProUGUI lockerTip;
		public TextMeshProUGUI progressTip;
		private int _id;
		public UIButtonPlaceHolders placeHolder;
		private bool _unlocked;

		private CareerGraph _graph;
		public void Init(CareerGraph node, PropertyController<int> prop)
		{
			_graph = node;
			iapLock.SetActive(false);
			
			placeHolder.img.texture = node.image;
			placeHolder.title.LabelText = node.displayName;
			placeHolder.desc.LabelText = node.desc;
			
			// Returns before the click listener is added, so a coming-soon entry cannot select a
			// career.
			if (node.comingSoon)
			{
				Destroy(lockRank.gameObject);
				placeHolder.comingSoon.SetActive(true);
				var sel = placeHolder.GetComponent<UnityEngine.UI.Selectable>();
				if (sel)
				{
					sel.interactable = false;
					sel.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
				}
				return;
			}
			
			CareerGraph lastCareer = null;
			// Starts at 1 so that the first career has no predecessor and is therefore always
			// unlocked.
			for (int i = 1; i < Globals.CareerList.Count; ++i)
			{
				if (Globals.CareerList[i] == node) lastCareer = Globals.CareerList[i-1];
			}
			_unlocked = (lastCareer == null) || lastCareer.ChampionShipUnlockNext;
			if (_unlocked)
			{
				Destroy(lockRank.gameObject);
			}
			else
			{
				// The current text of progressTip is used as a localization key. "$" becomes the
				// score needed, and "£" becomes the localized name of the previous career.
				progressTip.text = lastCareer == null ? "" : JMonoSingleton<LocalizationManager>.Instance.Get(progressTip.text)
					.Replace("$", lastCareer.scoreToUnlockNextChampionship.ToString())
					.Replace("£", JMonoSingleton<LocalizationManager>.Instance.Get("career." + lastCareer.displayName));
			}
			_id = node.uid;
			GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => {
				prop.Value = _id;
				JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushFirstChildState();
			});
		}

		private void OnDestroy()
		{
			if (JServices.Exists<IIAPChecker>())
			{
				JServices.Get<IIAPChecker>().OnPurchase -= CheckIAP;
			}
		}

		/// <summary>
		/// Only acts on unlocked careers. It collects the label of each required IAP with zero
		/// purchases, joined by ", ", into the locked tip, and shows the lock whenever any are
		/// missing.
		/// </summary>
		private void CheckIAP(IAPId item)
		{
			if (_unlocked)
			{
				bool checkIap = true;
				var checker = JServices.Get<IIAPChecker>();
				string missingIAPs = "";
				foreach (var iap in _graph.requiredIAP)
				{
					if (checker.PurchasedCount(iap, out var pass, false) == 0)
					{
						checkIap = false;
						if (!string.IsNullOrEmpty(missingIAPs)) missingIAPs += ", ";
						missingIAPs += pass.Label;
					}
				}
				iapLock.SetActive(!checkIap);
				if (!checkIap) lockerTip.text = JMonoSingleton<LocalizationManager>.Instance.Get("ui.career locked tip").Replace("*", missingIAPs);
			}
		}
		
		public  void OnClickIAPLocked()
		{
			var ctx = new PopupContext("openStoreTitle", "openStoreDesc", PopupContext.Mode.PopupMode_Options_NoTimeOut, true);
			JMonoSingleton<LobbyManager>.Instance.DisplayPopup(ctx);
		}
	}

}
