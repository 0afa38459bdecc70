/*
 * Fires a missile that fans sideways by its index during the first offsetTime seconds, then flies
 * straight. Replay items store index and launcherSpeed. OnEnable resets the fan timer, catches
 * remote copies up by stepping Move, and records or restores replay data.
 */
using Photon.Pun;
using System;
using UnityEngine;

[Serializable]
public class MissileReplayPickupItem: ReplayPickupItem
{
    public int index;    
    public float launcherSpeed;
    public MissileReplayPickupItem(Transform t, Pickup type): base(t,type)
    {
    }

    public void PrepareForRecording(Missile m)
    {
        launcherSpeed = m.launcherSpeed;
        index = m.index;
    }
    public void PrepareForReplay(Missile m)
    {
        m.launcherSpeed = launcherSpeed;
        m.index = index;
    }
}
public class Missile : MissileBase
{
    [Header("Homing Missile Specific")]
    public int index;
   
        
    public float offsetSideStart = 0.4f;
    public float offsetSide = 1.6f;
    public float offsetTime = 1f;

    float _timerOffset = 0f;
    /// <summary>
    /// With the defaults: 0.4 + 1.6 = 2 units.
    /// </summary>
    public float SpaceBetweenMissiles => offsetSideStart + offsetSide;

    private void Record()
    {
        _record = new MissileReplayPickupItem(transform, Pickup.Missile);
        (_record as MissileReplayPickupItem).PrepareForRecording(this);
        PickupManager.Instance.entries.Add(_record);
    }
    protected override void OnEnable()
    {
        // Reset before the base setup, so every reuse fans out again.
        _timerOffset = 0f;
        base.OnEnable();
        if (IsNetworkRemote)
        {
            var missileIntegrationUpdateCount = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);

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
            (_record as MissileReplayPickupItem).PrepareForReplay(this);
        }
    }

    private void FixedUpdate()
    {
        CheckLifeSpan();
        if (CheckCollision())
        {
            return;
        }
        
        // Spreads the total drift (index - 1) * offsetSide evenly over offsetTime: with the
        // defaults, index 0 drifts 1.6 left, index 1 stays centred, and index 2 drifts 1.6 right.
        _offsetX = _timerOffset < offsetTime ? (index - 1) * offsetSide * BikeAnimationController.ScaledfixedDeltaTime / offsetTime : 0;
        _timerOffset += BikeAnimationController.ScaledfixedDeltaTime;

        Move();
    }

}
