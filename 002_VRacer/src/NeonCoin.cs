/*
 * Acts as a Mine, except it records itself in replays as a NeonCoin pickup.
 */
using UnityEngine;

public class NeonCoin : Mine
{
    protected override void Record()
    {
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording)
        {
            _record = new ReplayPickupItem(transform, Pickup.NeonCoin);
            PickupManager.Instance.entries.Add(_record);
        }
    }

    
   
}
