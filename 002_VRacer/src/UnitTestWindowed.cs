/*
 * Alt+Enter, with either Enter key and either Alt key, toggles between a 1024×768 window and
 * 1920×1080 fullscreen.
 */
using UnityEngine;

public class UnitTestWindowed : MonoBehaviour
{
	private void Update()
	{
		// Returns unless an Enter key went down this frame while an Alt key is held.
		if ((!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter)) || (!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt)))
		{
			return;
		}
		if (Screen.fullScreen)
		{
			Debug.Log("Switching to windowed");
			Screen.SetResolution(1024, 768, fullscreen: false);
		}
		else
		{
			Debug.Log("Switching to fullscreen");
			Screen.SetResolution(1920, 1080, fullscreen: true);
		}
	}
}
