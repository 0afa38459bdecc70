/*
 * Registers its RawImage with the main bike's pickup controller as a weapon icon, hides itself,
 * and unregisters the icon when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class DashBoardWeapon : MonoBehaviour
{
	private RawImage _ri;
	private void Start()
	{
		_ri = GetComponent<RawImage>();

		if (Globals.MainBike) Globals.MainBike.PickupController.AddWeaponIcon(_ri);
		gameObject.SetActive(false);
	}
	
	void OnDestroy()
	{
		if(Globals.MainBike)Globals.MainBike.PickupController.RemoveWeaponIcon(_ri);
	}
}
