/*
 * Spawns the director controller under container while enabled and destroys that instance when
 * disabled.
 */
using UnityEngine;

public class ReplayPanelController : MonoBehaviour{

	public Transform container;
	public GameObject directorController;

	GameObject _instance;

	void OnEnable(){
		_instance = Instantiate(directorController , container);
	}


	void OnDisable(){
		Destroy(_instance);
	}
}
