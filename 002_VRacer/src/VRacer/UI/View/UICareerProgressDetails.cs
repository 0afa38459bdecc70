/*
 * Fills the career progress panel each time it is enabled, reading everything from the current
 * career. It shows the per-tier medal counts and point subtotals, the total score and the unlock
 * instructions. It then spawns one star per branch star and shows the cup or its instructions.
 * Last, it marks the three trophies and shows progress toward the first trophy not yet reached.
 * The star clones are kept in _garbage so that OnDisable can destroy them.
 */
using System.Collections.Generic;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.UI;

namespace VRacer.UI.View
{

	public class UICareerProgressDetails : MonoBehaviour
	{
		public TextMeshProUGUI[] medalCount;
		public TextMeshProUGUI[] medalSubTotal;
		public TextMeshProUGUI medalTotal;
		public TextMeshProUGUI globalInstructions;
		public Image star;
		public Color fadedStar;
		public Color fadedTrophy;
		public GameObject cupInstructions;
		public GameObject starsInstructions;
		public RawImage cupImage;
		public TextMeshProUGUI trophyInstructions;
		public Image trophyProgress;
		public Image[] trophies;
		private List<GameObject> _garbage = new List<GameObject>();

		private void OnEnable()
		{
			// Three medal tiers. Each medal in tier i is worth i+1 points, so 4 medals at index 2
			// show "x4" and "12".
			for (int i = 0; i < 3; ++i)
			{
				medalCount[i].text = "x" + JMonoSingleton<UICoreController>.Instance.CurrentCareer.MedalCount(i);
				medalSubTotal[i].text = (JMonoSingleton<UICoreController>.Instance.CurrentCareer.MedalCount(i) * (i+1)).ToString();
			}

			medalTotal.text = JMonoSingleton<UICoreController>.Instance.CurrentCareer.CurrentScore + " " + JMonoSingleton<LocalizationManager>.Instance.Get("career.points") 
				+ " / " + JMonoSingleton<UICoreController>.Instance.CurrentCareer.MaxScore;

			globalInstructions.text = JMonoSingleton<LocalizationManager>.Instance.Get("career.unlockinstructions").Replace("*", JMonoSingleton<UICoreController>.Instance.CurrentCareer.scoreToUnlockNextChampionship.ToString()); 

			int stars = JMonoSingleton<UICoreController>.Instance.CurrentCareer.BranchStarCount;
			int metStars = JMonoSingleton<UICoreController>.Instance.CurrentCareer.AchievedBranchStarCount;

			// The template star is switched on only while it is cloned, so the clones start
			// active. It is hidden again afterwards.
			star.gameObject.SetActive(true);
			for (int i = 0; i < stars; ++i)
			{
				var s = Instantiate(star, star.transform.parent);
				// The first metStars clones keep the template color, and the rest are faded. With
				// 5 stars and 3 met, 3 are full and 2 are faded.
				if (i >= metStars)
				{
					s.color = fadedStar;
				}
				_garbage.Add(s.gameObject);
			}
			star.gameObject.SetActive(false);
			starsInstructions.SetActive(metStars != stars);
			cupImage.gameObject.SetActive(JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipMainBranchFinished);
			cupInstructions.gameObject.SetActive(!JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipMainBranchFinished);
			if (JMonoSingleton<UICoreController>.Instance.CurrentCareer.ChampionShipMainBranchFinished)
			{
				cupImage.texture = JMonoSingleton<UICoreController>.Instance.CurrentCareer.cupImage;
			}

			int trophyCount = 3;
			// Stays -1 when every trophy target is at or below the score. In that case the
			// instructions and the progress bar are hidden.
			int firstUnreachedTarget = -1;
			for (int i = 0; i < trophyCount; ++i) {
				bool reached = JMonoSingleton<UICoreController>.Instance.CurrentCareer.TrophyTargetScore(i) <= JMonoSingleton<UICoreController>.Instance.CurrentCareer.CurrentScore;
				trophies[i].color = reached ? Color.white : fadedTrophy;
				if (!reached && firstUnreachedTarget == -1) {
					firstUnreachedTarget = i;
				}
			}
			trophyInstructions.gameObject.SetActive(firstUnreachedTarget != -1);
			trophyProgress.transform.parent.gameObject.SetActive(firstUnreachedTarget != -1);
			if (firstUnreachedTarget != -1) {
				// The fill is the score over the first unreached target. A score of 30 against a
				// target of 50 gives 0.6.
				trophyProgress.fillAmount = (float)JMonoSingleton<UICoreController>.Instance.CurrentCareer.CurrentScore 
					/ JMonoSingleton<UICoreController>.Instance.CurrentCareer.TrophyTargetScore(firstUnreachedTarget);
				// Process is run before the '*' placeholder is replaced with the target score.
				trophyInstructions.GetComponent<LocalizedText>().Process();
				trophyInstructions.text = trophyInstructions.text.Replace("*", JMonoSingleton<UICoreController>.Instance.CurrentCareer.TrophyTargetScore(firstUnreachedTarget).ToString());
			}
		}

		private void OnDisable()
		{
			foreach (var o in _garbage)
			{
				Destroy(o);
			}
		}
	}

}
