/*
 * Hides UICoreController's main panel while this object is enabled and shows it again when the
 * object is disabled.
 */
using UnityEngine;

namespace VRacer.UI.View
{
	public class UIShowPanel : MonoBehaviour
	{
		
		private void OnEnable()
		{
			JMonoSingleton<UICoreController>.Instance.mainPanel.Show(false);
		}

		private void OnDisable()
		{
			JMonoSingleton<UICoreController>.Instance.mainPanel.Show(true);
		}
	}
}
