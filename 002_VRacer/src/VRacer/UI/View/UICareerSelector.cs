/*
 * Rebuilds the main panel's scroll list on every enable. It clears the list, refreshes each career
 * in Globals.CareerList and adds one UICareerToggle per career, passing the shared careerId
 * property.
 */
using UnityEngine;
using VRacer.DataModel;
using Meltetor;

namespace VRacer.UI.View
{

	public class UICareerSelector : MonoBehaviour
	{
		public UICareerToggle careerToggle;

		private void OnEnable()
        {
	        JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
	        
            foreach (CareerGraph c in Globals.CareerList)
            {
				c.RefreshStatus();
				var g = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(careerToggle.transform);
				var tgl = g.GetComponent<UICareerToggle>();
				tgl.Init(c, JMonoSingleton<UICoreController>.Instance.careerId);
			}
        }
	}

}
