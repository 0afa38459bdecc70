/*
 * Appends an exclamation mark to the linked UI Text each time Do is called, for example from a
 * button event.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRButtonTest : MonoBehaviour
{
	public Text text;

	public void Do()
	{
		text.text += "!";
	}
}
