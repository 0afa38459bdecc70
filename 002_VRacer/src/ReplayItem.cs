/*
 * A base for pickup objects that can be recorded, replayed and networked. During recording,
 * disabling stamps the current PickupManager frame as the record's lifeSpan. During replay,
 * CheckLifeSpan explodes and hides the item when that frame arrives. Network status comes from
 * networkTime being positive, and ownership from PickupManager.
 */
using UnityEngine;

public class ReplayItem : MonoBehaviour
{
	public Pickup type;

	[Header("Damage")]
	public float energyDamage = 0.1f;

	public float dropSpeedPercentage = 0.5f;

	public int playerID;

	public ReplayPickupItem _record;

	public int spawnFrame;

	public int networkId = -1;

	/// <summary>
	/// The default of -1 marks an item as not networked, because IsNetwork needs a value above 0.
	/// </summary>
	public double networkTime = -1.0;

	public bool ownedByPlayer => playerID == JMonoSingleton<OpponentManager>.Instance.Player.playerdID;

	public bool IsNetwork => networkTime > 0.0;

	public bool IsNetworkOwned => JMonoSingleton<PickupManager>.Instance.NetworkOwned(playerID);

	public bool IsNetworkRemote
	{
		get
		{
			// An item is remote only when it is networked and PickupManager does not own its
			// playerID.
			if (networkTime > 0.0)
			{
				return !JMonoSingleton<PickupManager>.Instance.NetworkOwned(playerID);
			}
			return false;
		}
	}

	protected virtual void OnDisable()
	{
		if (_record != null && JMonoSingleton<PickupManager>.Instance.CurrentState == PickupManager.State.Recording)
		{
			_record.lifeSpan = JMonoSingleton<PickupManager>.Instance.frame;
		}
	}

	protected void CheckLifeSpan()
	{
		// This is exact equality against a float. Frame 120 matches a lifeSpan of 120, but a
		// skipped frame never matches.
		if (JMonoSingleton<PickupManager>.Instance.CurrentState == PickupManager.State.Replay && _record != null && JMonoSingleton<PickupManager>.Instance.frame == _record.lifeSpan)
		{
			Explode(null, null);
			base.gameObject.SetActive(false);
		}
	}

	public Transform Explode(Transform parent = null, BikeEngine bike = null)
	{
		// The explosion is spawned at the current position. The object is then deactivated, and
		// the manager's returned transform is passed back.
		Transform result = JMonoSingleton<PickupManager>.Instance.TriggerExplosion(type, base.transform.position, parent, bike);
		base.gameObject.SetActive(false);
		return result;
	}

	public void NetworkDispose()
	{
		// Only active objects explode, so a second dispose does nothing.
		if (base.gameObject.activeSelf)
		{
			Explode();
		}
	}
}
