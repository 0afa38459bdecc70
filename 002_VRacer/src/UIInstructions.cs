/*
 * On enable, points the sibling LocalizedText at "instructions_" plus state and refreshes it.
 */
using UnityEngine;
using Meltetor.UI;

public class UIInstructions : MonoBehaviour
{
	public string state;

	void OnEnable() {
		var l = GetComponent<LocalizedText>();
		l.key = "instructions_" + state;
		l.Process();
	}
}
