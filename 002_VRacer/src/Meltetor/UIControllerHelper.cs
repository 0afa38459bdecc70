/*
 * Adds an editor context-menu action that shows each TextMeshPro label's parent only when the
 * label has text; passing true includes inactive labels, so hidden parents can reappear.
 */
using UnityEngine;
using TMPro;

namespace Meltetor {

public class UIControllerHelper : JMonoBehaviour {
	[ContextMenu("ShowHide")]
	void ShowHide () {
		var l = GetComponentsInChildren<TextMeshProUGUI> (true);
		foreach (var t in l) {
			t.transform.parent.gameObject.SetActive (!string.IsNullOrEmpty (t.text));		
		}
	}	
}

}
