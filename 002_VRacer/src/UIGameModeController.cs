/*
 * Each click of the button sets the global game mode to this component's mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameModeController : MonoBehaviour
{
	public GameMode mode = GameMode.Combat;

	void Start() {
		GetComponent<Button>().onClick.AddListener( ()=> {
			Globals.GameMode = mode;
        } );
    }
}
