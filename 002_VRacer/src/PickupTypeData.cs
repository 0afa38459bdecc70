/*
 * An asset holding shared pickup settings: deactivated, glow and icon materials, categories,
 * reactivation time, icon size and height, and an icon count on texture.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PickupTypeData", menuName = "VRacer/PickupTypeData", order = 1)]
public class PickupTypeData : ScriptableObject
{
	public Material deactivatedMaterial;

	public Material glowMaterial;

	public Material iconMaterial;

	public PickupController.Category[] categories;

	public float reactivationTime = 2f;

	public float iconSize = 2f;

	public float iconHeight = 2f;

	public int iconOnTextureCount = 16;
}
