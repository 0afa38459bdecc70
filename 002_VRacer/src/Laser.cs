/*
 * Fires a straight-flying laser shot built on MissileBase. OnEnable catches remote copies up by
 * stepping Move once per elapsed fixed step, then records or restores index and launcherSpeed for
 * replays. Each physics step checks lifespan and collision and moves only if nothing was hit.
 */
using Photon.Pun;
using System;
using UnityEngine;

[Serializable]
public class LaserReplayPickupItem : ReplayPickupItem
{
    public int index;
    public float launcherSpeed;
    public LaserReplayPickupItem(Transform t, Pickup type) : base(t, type)
    {
    }

    public void PrepareForRecording(Laser m)
    {
        launcherSpeed = m.launcherSpeed;
        index = m.index;
    }
    public void PrepareForReplay(Laser m)
    {
        m.launcherSpeed = launcherSpeed;
        m.index = index;
    }
}
public class Laser : MissileBase
{
    [Header("Homing Missile Specific")]
    public int index;
   

    public float reloadTime = 1;
    public int ammoCount = 5;

    private void Record()
    {
        _record = new LaserReplayPickupItem(transform, Pickup.Laser);
        (_record as LaserReplayPickupItem).PrepareForRecording(this);
        PickupManager.Instance.entries.Add(_record);
    }
    protected override void OnEnable()
    {
      
        base.OnEnable();
        if (IsNetworkRemote)
        {
            // Counts fixed steps since the network spawn time: a 0.06 s delay at a 0.02 s step
            // gives 3 extra Move calls.
            var missileIntegrationUpdateCount = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);
   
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
            (_record as LaserReplayPickupItem).PrepareForReplay(this);
        }
    }   

    private void FixedUpdate()
    {
        CheckLifeSpan();
        if (CheckCollision())
        {
            return;
        }

        // Zero sideways offset means every step travels straight along the shot's forward axis.
        _offsetX = 0f;
        Move();
    } 
}
