/*
 * Spawns a row of pickups at its own transform and takes part in replay. In Start, a replaying row
 * first takes its data from its record. The row is then created on the current track, the listed
 * types are forced onto the controllers, and the controllers are parented under the row. Outside
 * replay the row records itself when recording and destroys itself after lifeSpan seconds. In
 * replay, FixedUpdate destroys it once PickupManager's frame reaches the recorded lifespan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupRow : ReplayItem
{
	public PickupNodeData data;

	public float lifeSpan = 20f;

	public Action OnHit;

	private void Record()
	{
		if (JMonoSingleton<PickupManager>.Instance.CurrentState == PickupManager.State.Recording)
		{
			// The record takes this transform's position, rotation and current frame, uses type
			// Spawner, and copies this row's data.
			PickupRowReplayPickupItem pickupRowReplayPickupItem = new PickupRowReplayPickupItem(base.transform, Pickup.Spawner);
			pickupRowReplayPickupItem.PrepareForRecording(this);
			_record = pickupRowReplayPickupItem;
			JMonoSingleton<PickupManager>.Instance.entries.Add(_record);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Stopping coroutines also ends the lifeSpan wait in Start, so a row disabled earlier is
		// not destroyed by it.
		StopAllCoroutines();
	}

	private IEnumerator Start()
	{
		if (JMonoSingleton<PickupManager>.Instance.CurrentState == PickupManager.State.Replay)
		{
			PickupRowReplayPickupItem pickupRowReplayPickupItem = _record as PickupRowReplayPickupItem;
			if (pickupRowReplayPickupItem != null)
			{
				pickupRowReplayPickupItem.PrepareForReplay(this);
			}
			else
			{
				UnityEngine.Debug.Log(_record?.ToString() + " but tmp is null " + pickupRowReplayPickupItem?.ToString());
			}
		}
		List<PickupController> controllers = Track.currentTrack.CreatePickupRow(data, base.transform.position, base.transform.forward, base.transform.up, true, true);
		int controllerIndex = 0;
		// None entries are skipped without using a controller. Types [A, None, B] put A on
		// controller 0 and B on controller 1.
		for (int i = 0; i < data.pickupType.Count; i++)
		{
			if (data.pickupType[i] != Pickup.None)
			{
				controllers[controllerIndex].ForceType(data.pickupType[i]);
				controllerIndex++;
			}
		}
		foreach (PickupController item in controllers)
		{
			item.transform.SetParent(base.transform);
		}
		if (JMonoSingleton<PickupManager>.Instance.CurrentState != PickupManager.State.Replay)
		{
			Record();
			yield return new WaitForSeconds(lifeSpan);
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void FixedUpdate()
	{
		if (JMonoSingleton<PickupManager>.Instance.CurrentState == PickupManager.State.Replay && _record != null && JMonoSingleton<PickupManager>.Instance.frame >= _record.lifeSpan)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
