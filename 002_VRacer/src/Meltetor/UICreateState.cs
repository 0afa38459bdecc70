/*
 * Clears the main UI panel whenever this object becomes enabled.
 */
using UnityEngine;
using VRacer.UI.View;

namespace Meltetor {

public class UICreateState : JMonoBehaviour {
	void OnEnable () {
		JMonoSingleton<UICoreController>.Instance.mainPanel.Clear ();
	}
}

}
