/*
 * Fires machine gun rounds on MissileBase with the same flow as the other projectiles. On enable,
 * remote copies run Move once per fixed step elapsed since the network spawn, and the replay item
 * stores or restores index and launcherSpeed. Each physics step checks lifespan, stops on a
 * collision, and otherwise moves straight ahead.
 */
using Photon.Pun;
using System;
using UnityEngine;

[Serializable]
public class MachineGunReplayPickupItem : ReplayPickupItem
{
    public int index;
    public float launcherSpeed;
    public MachineGunReplayPickupItem(Transform t, Pickup type) : base(t, type)
    {
    }

    public void PrepareForRecording(MachineGun m)
    {
        launcherSpeed = m.launcherSpeed;
        index = m.index;
    }
    public void PrepareForReplay(MachineGun m)
    {
        m.launcherSpeed = launcherSpeed;
        m.index = index;
    }
}
public class MachineGun : MissileBase
{
    [Header("Homing Missile Specific")]
    public int index;
   

    public float reloadTime = 0.1f;
    public int ammoCount = 50;

    private void Record()
    {
        _record = new MachineGunReplayPickupItem(transform, Pickup.MachineGun);
        (_record as MachineGunReplayPickupItem).PrepareForRecording(this);
        PickupManager.Instance.entries.Add(_record);
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (IsNetworkRemote)
        {
            // Counts the catch-up steps: a 0.1 s delay at a 0.02 s step gives 5.
            var missileIntegrationUpdateCount = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);
    
            // Logs only when a catch-up actually happens.
            if (missileIntegrationUpdateCount > 0)
            {
                Debug.Log("Compensate missile lag " + missileIntegrationUpdateCount);
            }
            for (int i = 0; i < missileIntegrationUpdateCount; i++)
            {
                Move();
            }
        }
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording)
        {
            Record();
        }
        if (PickupManager.Instance.CurrentState == PickupManager.State.Replay)
        {
            (_record as MachineGunReplayPickupItem).PrepareForReplay(this);
        }
    }

    private void FixedUpdate()
    {
        CheckLifeSpan();
        if (CheckCollision())
        {
            return;
        }

        // No sideways drift, so rounds fly straight.
        _offsetX = 0f;
        Move();
    } 
}
