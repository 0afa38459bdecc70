/*
 * Shows screenFocusLost while the application is unfocused by polling focus every frame, and keeps
 * it hidden in the editor.
 */
using UnityEngine;

public class FocusLostController : MonoBehaviour
{
	public GameObject screenFocusLost;

	private bool _isFocused = false;

	public bool IsFocused
	{
		set
		{
			// The change check means SetActive runs only when focus flips, not every frame.
			if (_isFocused != value)
			{
				_isFocused = value;
				screenFocusLost.SetActive(!_isFocused && !Application.isEditor);
			}
		}
	}

	private void Start()
	{
		// _isFocused starts false, so this counts as a change and hides the screen at startup.
		IsFocused = true;
	}

	private void Update()
	{
		IsFocused = Application.isFocused;
	}
}
