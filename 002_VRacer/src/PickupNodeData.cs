/*
 * A serializable pickup row: how many pickups it holds, the type of each, and an optional custom
 * spacing.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class PickupNodeData
{
	public int count;

	public List<Pickup> pickupType;

	public bool customSpacing = false;

	public float spacing = 4.5f;

	/// <summary>
	/// Resizes pickupType to match count, padding with RandomWeapon and trimming from the end. A
	/// count of 0 sets the list to null. For example, count 3 with one entry adds two.
	/// </summary>
	public void RefreshEditor()
	{
		if (count == 0)
		{
			pickupType = null;
			return;
		}
		if (pickupType == null)
		{
			pickupType = new List<Pickup>();
		}
		while (pickupType.Count < count)
		{
			pickupType.Add(Pickup.RandomWeapon);
		}
		while (pickupType.Count > count)
		{
			pickupType.RemoveAt(pickupType.Count - 1);
		}
	}
}
