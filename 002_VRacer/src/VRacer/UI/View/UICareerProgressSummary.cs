/*
 * Shows the current career's score as "current/max", such as "42/120", each time it is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meltetor;

namespace VRacer.UI.View
{

	public class UICareerProgressSummary : MonoBehaviour
	{
		public TextMeshProUGUI score;
		
		private void OnEnable()
		{
			score.text = JMonoSingleton<UICoreController>.Instance.CurrentCareer.CurrentScore + "/" + JMonoSingleton<UICoreController>.Instance.CurrentCareer.MaxScore;
		}
	}

}
