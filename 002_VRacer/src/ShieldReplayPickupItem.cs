/*
 * A replay record of a shield pickup that also stores the given opponent id.
 */
using System;
using UnityEngine;

[Serializable]
public class ShieldReplayPickupItem : ReplayPickupItem
{
	public int opponentId;

	public ShieldReplayPickupItem(Transform t, Pickup type, int id)
		: base(t, type)
	{
		opponentId = id;
	}
}
