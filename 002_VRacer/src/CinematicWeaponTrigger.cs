/*
 * Each time this component is enabled, it sets the bike's weapon and fires it through
 * PickupManager.
 */
using UnityEngine;


public class CinematicWeaponTrigger: MonoBehaviour
{
    public BikeEngine bike;
    public Pickup weapon;

    void OnEnable()
    {
        bike.PickupController.CurrentWeapon = weapon;
        JMonoSingleton<PickupManager>.Instance.UseWeaponCinematic(bike);
    }
}
