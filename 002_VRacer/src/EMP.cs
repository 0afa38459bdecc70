/*
 * Drives an EMP wave that slides along the track each fixed step and spans the track width. It
 * hits each rival bike at most once and sets off mines, and in MineAttack also drones, that lie in
 * its path. EMPReplayPickupItem stores the launcher speed so that replay playback rebuilds the
 * same travel speed. When enabled, a remote network copy first catches up by running Move once per
 * fixed step of elapsed network time. The shot is then recorded, or restored from its replay
 * entry. FixedUpdate checks the lifespan and moves the wave, which explodes when its timer runs
 * out.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[System.Serializable]
public class EMPReplayPickupItem : ReplayPickupItem {
    public float launcherSpeed;

    public EMPReplayPickupItem(Transform t, Pickup type) : base(t, type) {
    }

    public void PrepareForRecording(EMP m) {
        launcherSpeed = m.launcherSpeed;
    }

    public void PrepareForReplay(EMP m) {
        m.launcherSpeed = launcherSpeed;
    }
}

public class EMP : ReplayItem {
    [Header("EMP Specific")]
    public float speed = 100;
    public float launcherSpeed;

    public float time = 4;
    public float hitSlowDownTime = 1f;
    private List<BikeEngine> _hits = new List<BikeEngine>();

    private float _timer;

    public ParticleSystem[] effectBar;

    public Vector2 aiDropTimeMinMax = new Vector2(1f, 3f);

    public SimpleAudioEvent launch;

    private int _nearest = -1;

    private void Record() {
        EMPReplayPickupItem e = new EMPReplayPickupItem(transform, Pickup.EMP);
        e.PrepareForRecording(this);
        _record = e;
        PickupManager.Instance.entries.Add(_record);
    }

    private void OnEnable() {
        _timer = time;
        _hits.Clear();
        _nearest = -1;

        if (IsNetworkRemote) {
            // For example, 0.1 s of network delay at a 0.02 s fixed step gives 5 catch-up moves.
            int c = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);

            for (int i = 0; i < c; i++) {
                Move();
            }
        }

        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording) {
            Record();
        }
        if (PickupManager.Instance.CurrentState == PickupManager.State.Replay) {
            (_record as EMPReplayPickupItem).PrepareForReplay(this);
        }
    }
    /// <summary>
    /// The slowdown grows with age: half of dropSpeedPercentage at launch, the full value at the
    /// end. With time 4 and 2 s left, it is 0.75 of it.
    /// </summary>
    private float ActualDropSpeedPercentage => Mathf.Lerp(.5f, 1f, 1f - _timer / time) * dropSpeedPercentage;

    private void Move() {
        Vector3 p0;
        if (Globals.Track == null) {
            gameObject.SetActive(false);
            return;
        }

        p0 = transform.position; // Actual intended position
        // The nearest-segment search is seeded with the previous result, which is -1 right after
        // OnEnable.
        _nearest = Globals.Track.NearestTrackSegment(transform.position, _nearest);
        Vector3 onFloor = Track.OnFloorNormal(p0, transform.up);
        // Faces the track centre three segments ahead, banked to the floor normal.
        transform.LookAt(Globals.Track.TrackInfo.Center(_nearest + 3), onFloor);

        Vector3 shape = Vector3.zero;
        float m;

        // Every effect bar is widened to the full track width at this segment. shape keeps the
        // last bar's scale and sets the hit width, so with no bars the width is zero and nothing
        // is hit.
        for (int i = 0; i < effectBar.Length; i++) {
            var shapeModule = effectBar[i].shape;
            shape = shapeModule.scale;
            shape.x = Globals.Track.TrackInfo._aiData[_nearest].halfWidth * 2f;
            shapeModule.scale = shape;
        }
        // Speeds are in km/h, so dividing by 3.6 gives m/s. For example, 100 + 200 km/h at a 0.02
        // s step moves about 1.67 m.
        m = (launcherSpeed + speed) / 3.6f * BikeAnimationController.ScaledfixedDeltaTime; // Distance to travel in the next fixed frame

        if (OpponentManager.Exists) {
            for (int i = 0; i < OpponentManager.Instance.RaceOpponents.Count; i++) {
                Opponent o = OpponentManager.Instance.RaceOpponents[i];
                // The shooter's own bike, and any bike this wave has already hit, are skipped.
                if (o.playerdID != playerID && !_hits.Contains(o.bike)) {
                    var tp = transform.InverseTransformPoint(o.bike.transform.position);
                    // The hit box is in the wave's local space: within half the width sideways,
                    // and from 0 to two steps' distance ahead.
                    if (Mathf.Abs(tp.x) < shape.x / 2f && tp.z >= 0f && tp.z <= m * 2f) {
                        _hits.Add(o.bike);
                        o.bike.WeaponHit(energyDamage, Pickup.EMP, 180f, playerID, () => {
                            o.bike.Gears.DropSpeed(ActualDropSpeedPercentage, hitSlowDownTime);
                        }, 1f);
                    }
                }
            }
        }

        foreach (GameObject mine in PickupManager.Instance.MinePool.Items) {
            if (mine.activeInHierarchy) {
                // Could miss at high speed
                var tp = transform.InverseTransformPoint(mine.transform.position);
                if (Mathf.Abs(tp.x) < shape.x / 2f && tp.z >= 0f && tp.z <= m * 2f) {
                    mine.GetComponent<Mine>().Explode();
                }
            }
        }

        if (Globals.GameMode == GameMode.MineAttack) {
            for (int i = 0; i < MineAttackRaceState.Instance.Drones.Count; i++) {
                NeonDrone mine = MineAttackRaceState.Instance.Drones[i];
                // Could miss at high speed
                var tp = transform.InverseTransformPoint(mine.transform.position);
                if (Mathf.Abs(tp.x) < shape.x / 2f && tp.z >= 0f && tp.z <= m * 2f) {
                    mine.Explode();
                    // The index is stepped back so that, if the exploded drone leaves the list,
                    // the next one is still checked.
                    i--;
                }
            }
        }

        transform.Translate(0f, 0f, m, Space.Self);

        // Lifespan
        _timer -= BikeAnimationController.ScaledfixedDeltaTime;
        // Once the remaining lifespan drops below zero, the wave explodes.
        if (_timer < 0f) {
            _hits.Clear();
            Explode();
        }
    }

    private void FixedUpdate() {
        CheckLifeSpan();
        Move();
    }

}
