/*
 * Builds one node button on the career map from a CareerNode. Init first sets the medal tint and
 * calls InitToggle to wire the shared challenge-id property. It then styles the node by cup type,
 * syncs the UIFxScale range to the resulting scale, colors the node by lock state, places it on
 * the map and finally assigns _id. Hover only swaps the icon tint.
 */
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
	public class UICareerChallengeToggle : IntToggle
	{
		public Sprite starBg;
		public Sprite cupBg;
		public Sprite starGlow;
		public Sprite cupGlow;
		public Image selected;
		public Image[] bg;
		public Image[] swappable;
		public float starUpscale = 1.1f;
		public float cupUpscale = 1.2f;
		public Image icon;
		public Image iapLock;
		public Image subBranch;
		public Image subBranchComplete;
		public Color locked;
		public Color unlocked;
		public Color selectedIap;
        public Color[] medalColor;
		public Color unlockedIcon;
        public Color lockedIcon;
        public Color hoverIcon;
        public Image medalDisplay;
		public Sprite[] gameMode;
		
		private CareerNode _node;
        private TrackDesc _trackDesc;
        public CareerNode Node => _node;

		public void Init(CareerNode node, TrackDesc desc, Vector2 scale, Vector3 origin, int medal, bool interactable, PropertyController<int> prop)
		{
            _node = node;
            _trackDesc = desc;
            name = "CareerEvent_" + _node.uid;
            // A medal below zero means no medal, and the display is hidden. Otherwise the medal
            // indexes medalColor directly.
            medalDisplay.gameObject.SetActive(medal >= 0);
            if (medal >= 0)
            {
                medalDisplay.color = medalColor[medal];
            }
			// A node that is not unlocked is never interactable, whatever the caller passes.
			InitToggle(prop, interactable && _node.Unlocked);
			iapLock.gameObject.SetActive(!JMonoSingleton<UICoreController>.Instance.CurrentCareer.free && JServices.Get<IIAPChecker>().PurchasedCount(_trackDesc.iap, out _, false) == 0);
			_toggle.onValueChanged.AddListener(x => {
				iapLock.color = x ? selectedIap : unlocked;
			});
			// This reads activeInHierarchy, so it depends on the IAP lock being set just above.
			// The sub-branch marker only shows when no IAP lock covers it.
			subBranch.gameObject.SetActive(!iapLock.gameObject.activeInHierarchy && _node.Cup == CareerNode.CupType.SubBranch);
			switch (_node.Cup)
			{
				case CareerNode.CupType.Complete:
					selected.sprite = cupGlow;
					transform.localScale = cupUpscale * Vector3.one;
					foreach (var image in swappable)
					{
						image.sprite = cupBg;
					}
					break;
				case CareerNode.CupType.SubBranch:
					selected.sprite = starGlow;
					foreach (var image in swappable)
					{
						image.sprite = starBg;
					}
					transform.localScale = starUpscale * Vector3.one;
					// A completed sub-branch shows the complete sprite and hides the plain one. A
					// medal of 0 or higher counts as complete.
					subBranchComplete.enabled = _node.AchievedMedal(JMonoSingleton<UICoreController>.Instance.CurrentCareer) >= 0;
					subBranch.enabled = !subBranchComplete.enabled;
					break;
			}
			// Copies only x and y of the new scale into both ends of the scale effect, keeping
			// their z. This stops the effect from undoing the cup or star upscale.
			var fx = GetComponent<UIFxScale>();
			var v = fx.startScale;
			v.x = transform.localScale.x;
			v.y = transform.localScale.y;
			fx.startScale = v;
			v = fx.endScale;
			v.x = transform.localScale.x;
			v.y = transform.localScale.y;
			fx.endScale = v;
			
			foreach (var image in bg)
			{
				image.color = _node.Unlocked ? unlocked : locked;
			}
			iapLock.color = unlocked;
			icon.color = _node.Unlocked ? unlockedIcon : lockedIcon;
			// The modulo wraps the mode value onto the sprite array. For example, a type value of
			// 5 picks sprite 1.
			icon.sprite = gameMode[(int) _node.type % 4];
			if (_node.overrideIcon != null)
			{
				icon.sprite = _node.overrideIcon;
			}
			
			// The node's x maps to screen x and its z to screen y. With scale (90,70) and position
			// (2,0,1), the result is (180,70,0) plus the origin.
			transform.localPosition = new Vector3(scale.x * _node.position.x, scale.y * _node.position.z, 0) + origin;

			// Set last, so the toggle's listener and property callback compare against this node's
			// uid.
			_id = _node.uid;
		}

		[ContextMenu("TestMedal")]
		public void TestMedal()
		{
			Debug.Log(_node.AchievedMedal(JMonoSingleton<UICoreController>.Instance.CurrentCareer));
		}

		public void Hover(bool state)
		{
			icon.color = state ? hoverIcon : (_node.Unlocked ? unlockedIcon : lockedIcon);
		}
	}

}
