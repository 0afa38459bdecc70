/*
 * Draws the current career as a node map and drives the selection of a challenge. OnEnable clears
 * earlier content, spawns one UICareerChallengeToggle per node and sizes the container to the node
 * spread. It then draws a link line for each edge between nodes and starts AutoSelect. All toggles
 * share UICoreController.challengeId, so a node selection changes that property. The listener
 * added in Start then runs RefreshDisplay, which loads the node's race settings into
 * Globals.GameContext and fills the labels. Clean destroys everything OnEnable built.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meltetor;
using Meltetor.UI;
using System.Collections.Generic;
using System.Collections;
using VRacer.DataModel;

namespace VRacer.UI.View
{

	public class UICareerTrackSelector : JMonoBehaviour
	{
		public Transform container;
		public Vector2 scale = new Vector2(90, 70);
		public RectTransform startFrame;
		public RectTransform progressFrame;
		public UICareerChallengeToggle button;
		public RectTransform link;
		public Color unlockedLinkColor = Color.white;
		public RectTransform careerProgress;
		private RectTransform _careerProgress;
		public GameObject playCareerButton;
		public TextMeshProUGUI modeLabel;
		public TextMeshProUGUI trackLabel;
		public TextMeshProUGUI nodeDesc;
		public UIChallengeRecap challengeRecap;
		/// <summary>
		/// A one-shot flag, consumed by AutoSelect to move the selection onto the first linked
		/// node.
		/// </summary>
		public static bool challengeJustGotUnlocked;
		private List<UICareerChallengeToggle> _garbage = new List<UICareerChallengeToggle>();
		private List<GameObject> _garbageLinks = new List<GameObject>();
		/// <summary>
		/// The last challenge id seen while active. It is reset to -1 by Clean.
		/// </summary>
		private int _challengeId = -1;

		private UIPopupController _tooltip;

		private void OnEnable()
		{
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();

			// Clears any previous selection before the nodes are rebuilt.
			JMonoSingleton<UICoreController>.Instance.challengeId.Value = -1;
			
			Clean();
			
			container.gameObject.SetActive(true);
			// Tracks the bounding box of node positions. min starts high so that the first node
			// replaces it.
			Vector3 min = 10000 * Vector3.one;
			Vector3 max = Vector3.zero;
			// The origin is the career's display offset times the grid scale, plus the start frame
			// position. With scale (90,70) and offset (1,-2), that gives (90,-140) before the
			// frame is added.
			var origin = (Vector3) Vector2.Scale(scale, JMonoSingleton<UICoreController>.Instance.CurrentCareer.displayOffset);
			origin += startFrame.transform.localPosition;
			foreach (CareerNode n in JMonoSingleton<UICoreController>.Instance.CurrentCareer.nodes)
            {
                var g = Instantiate(button, container);
                var medal = n.AchievedMedal(JMonoSingleton<UICoreController>.Instance.CurrentCareer);
				// Nodes with a medal below 2 stay replayable. A node at 2 or above is only
				// interactable when the career allows replay.
				var interactable = medal < 2 || JMonoSingleton<UICoreController>.Instance.CurrentCareer.replayable;
                g.Init(n, Globals.TrackDescData.GetTrackById(n.trackId.ToString()), scale, origin, medal, interactable, JMonoSingleton<UICoreController>.Instance.challengeId);
                
                min = Vector3.Min(min, g.transform.localPosition);
                max = Vector3.Max(max, g.transform.localPosition);
                _garbage.Add(g);
            }
            // The width is the horizontal node spread plus 600. Nodes from x 100 to 1000 give
            // 1500.
            container.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (max - min).x + 600);
            container.transform.localPosition = Vector3.zero;
            
            _careerProgress = Instantiate(careerProgress, container);
            _careerProgress.transform.localPosition = progressFrame.transform.localPosition;
            
            
            // For each link id on each node (self-links skipped), a line is drawn from the source
            // node to every toggle with that uid. Its length is the distance between the two
            // nodes.
            foreach (var g in _garbage)
            {
	            foreach (var level in g.Node.linksTo)
	            {
		            if (level != g.Node.uid)
		            {
			            foreach (var target in _garbage)
			            {
				            if (target.Node.uid == level)
				            {
					            var l = Instantiate(link, container);
					            l.transform.localPosition = g.transform.localPosition;
					            var v = target.transform.localPosition - l.transform.localPosition;
					            l.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, v.magnitude);
					            // Atan2(y, x) returns an angle over the full circle, and the
					            // line is anchored at the source node, so a link pointing leftward
					            // is drawn rotated toward its target.
					            l.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
					            // Index 1 puts the line early among its siblings, so it renders
					            // behind node buttons that come later in the hierarchy.
					            l.transform.SetSiblingIndex(1);
					            _garbageLinks.Add(l.gameObject);
					            if (target.Node.Unlocked) l.GetComponent<Image>().color = unlockedLinkColor;
				            }
			            }
		            }
	            }
            }
            
            // Selection is left to the coroutine, which runs after the end of the frame.
            StartCoroutine(AutoSelect());
		}

		private void OnDisable()
		{
			Clean();
		}

		/// <summary>
		/// Called both before a rebuild and on disable. It disposes the toggles, destroys the
		/// links, the progress widget and the tooltip, and forgets the selection.
		/// </summary>
		private void Clean()
		{
			if (_careerProgress)
			{
			    Destroy(_careerProgress.gameObject);
			}
			container.gameObject.SetActive(false);
			foreach (var t in _garbage)
			{
				t.Dispose();
			}
			_garbage.Clear();
			foreach (var go in _garbageLinks)
			{
				Destroy(go);
			}
			_garbageLinks.Clear();
			_challengeId = -1;
			if (_tooltip)
			{
				Destroy(_tooltip.gameObject);
			}
		}

		/// <summary>
		/// Subscribes once for the lifetime of the component. Changes are ignored while the object
		/// is inactive.
		/// </summary>
		private void Start()
		{
			JMonoSingleton<UICoreController>.Instance.challengeId.OnValueChanged += x => {
				if (gameObject.activeInHierarchy)
				{
					_challengeId = x;
					RefreshDisplay();
				}
			};
			RefreshDisplay();
		}
		
		/// <summary>
		/// Reads the selected node from the property rather than from _challengeId. A missing node
		/// only clears the description.
		/// </summary>
		void RefreshDisplay()
		{
			playCareerButton.SetActive(true);
			CareerNode node = JMonoSingleton<UICoreController>.Instance.CurrentCareer.GetNodeByID(JMonoSingleton<UICoreController>.Instance.challengeId.Value);
			if (node != null)
			{
				Globals.GameMode = node.type;
				Globals.GameContext.Init();
				Globals.GameContext.lapCount = node.lapCount;
				// Uses the harder of the node's and the player's difficulty. A node at 2 with a
				// setting of 3 gives 3.
				Globals.GameContext.difficulty = Mathf.Max(node.difficulty, JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value);
				Globals.GameContext.gearSettingsIndex = node.gearSettings;
				// Reset for each node, so one node's weapon list does not carry over to the next.
				CareerNode.CareerWeaponList = null;
				if (node.useSettingsOverrides)
				{
					switch (node.type)
					{
						case GameMode.TimeTrial:
							Globals.GameContext.turbo = node.overrides.turbo;
							break;
						case GameMode.Eliminator:
						case GameMode.Combat:
							Globals.GameContext.turbo = node.overrides.turbo;
							Globals.GameContext.weapons = node.overrides.weapons;
							// The energy bar follows the weapons override.
							Globals.GameContext.energyBar = node.overrides.weapons;
							if (node.overrides.availableWeapons != null && node.overrides.availableWeapons.Count > 0) CareerNode.CareerWeaponList = node.overrides.availableWeapons;
							break;
					}
				}
				
				// The tooltip is shown after a 0.5 second delay, and Clean destroys it.
				JMonoSingleton<Globals>.Instance.Wait(0.5f, () => { _tooltip = JMonoSingleton<LobbyManager>.Instance.DisplayTooltip(node.tooltip); });
				JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = node.trackId.ToString();
				modeLabel.text = JMonoSingleton<LocalizationManager>.Instance.Get("menu." + Globals.GetModeName(node.type, node.useSettingsOverrides && !node.overrides.weapons));
				var track = Globals.TrackDescData.GetTrackById(node.trackId.ToString());
				trackLabel.text = track.name;

				Globals.GameContext.challengeGoals = node.ChallengeGoals;
				challengeRecap.Init(node.IsTimeScore, node.IsRankMode, node.ChallengeGoals, node.Unlocked);
				challengeRecap.PlayerScore(node.IsTimeScore, node.IsRankMode, node.AchievedScore(JMonoSingleton<UICoreController>.Instance.CurrentCareer),
					node.AchievedMedal(JMonoSingleton<UICoreController>.Instance.CurrentCareer), node.GetCreditsForRace(1));

				// When the track's IAP is not owned and the career is not free, a warning naming
				// the missing pass replaces the description and the play button is hidden.
				if (JServices.Get<IIAPChecker>().PurchasedCount(track.iap, out var pass, false) == 0 && !JMonoSingleton<UICoreController>.Instance.CurrentCareer.free)
				{
					nodeDesc.text = JMonoSingleton<LocalizationManager>.Instance.Get("iap.trackWarning").Replace("*", pass.Label);
					nodeDesc.gameObject.SetActive(true);
					playCareerButton.SetActive(false);
				}
				else
				{
					nodeDesc.text = JMonoSingleton<LocalizationManager>.Instance.Get($"career.{JMonoSingleton<UICoreController>.Instance.CurrentCareer.uid}.{node.uid}");
					// The description is hidden when the looked-up text starts with "%".
					nodeDesc.gameObject.SetActive(!nodeDesc.text.StartsWith("%"));
				}
			}
			else
			{
				nodeDesc.text = "";
			}
		}

		/// <summary>
		/// Waits until the end of the frame. It keeps _challengeId if that id names an unlocked
		/// node, and otherwise falls back to the career's LatestChallengeId. Writing the property
		/// triggers RefreshDisplay and the matching toggle.
		/// </summary>
		private IEnumerator AutoSelect()
		{
			yield return Globals.waitForEndOfFrame;
			var node = JMonoSingleton<UICoreController>.Instance.CurrentCareer.GetNodeByID(_challengeId);
			if (node == null || !node.Unlocked) node = JMonoSingleton<UICoreController>.Instance.CurrentCareer.GetNodeByID(JMonoSingleton<UICoreController>.Instance.CurrentCareer.LatestChallengeId);
			if (challengeJustGotUnlocked)
			{
				challengeJustGotUnlocked = false;
				if (node.linksTo != null && node.linksTo.Count > 0)
				{
					var otherNode = JMonoSingleton<UICoreController>.Instance.CurrentCareer.GetNodeByID(node.linksTo[0]);
					if (otherNode != null && otherNode.Unlocked) node = otherNode;
				}
			}
			JMonoSingleton<UICoreController>.Instance.challengeId.Value = node.uid;
		}
	}

}
