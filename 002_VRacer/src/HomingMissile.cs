/*
 * Steers a homing missile toward a target opponent. HomingMissileReplayPickupItem saves the target
 * id and launcher speed for replay. OnEnable restores replay data, resolves the numeric target to
 * a bike, lets remote network copies catch up by one Move per elapsed fixed step, and records the
 * shot. Each FixedUpdate turns the missile toward the track ahead or toward the bike, depending on
 * distance, then checks for collision and moves.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using DG.Tweening;
using Random = UnityEngine.Random;

[System.Serializable]
public class HomingMissileReplayPickupItem : ReplayPickupItem {
    public int target;
    public float launcherSpeed;

    public HomingMissileReplayPickupItem(Transform t, Pickup type) : base(t, type) {
    }

    public void PrepareForRecording(HomingMissile m) {
        target = m.target;
        launcherSpeed = m.launcherSpeed;
    }

    public void PrepareForReplay(HomingMissile m) {
        m.launcherSpeed = launcherSpeed;
        m.target = target;
    }
}

public class HomingMissile : MissileBase {
    [Header("Homing Missile Specific")]
    public int target = -1;
    [SerializeField]
    private BikeEngine _target;

    public float BECOME_PRECISE_DISTANCE = 40f;
    public float STOP_HOMING_AT_DISTANCE = 5f;
    public float homingDampening = 0.1f, homingNearDampening = 0.75f;

    private int _nearest = -1;

    private void Record() {
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording) {
            HomingMissileReplayPickupItem e = new HomingMissileReplayPickupItem(transform, Pickup.HomingMissile);
            e.PrepareForRecording(this);
            _record = e;
            PickupManager.Instance.entries.Add(_record);
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        _target = null;
        if (PickupManager.Instance.CurrentState == PickupManager.State.Replay) {
            (_record as HomingMissileReplayPickupItem).PrepareForReplay(this);
        }
        // With no target id, the missile skips lag catch-up, target lookup and recording, and
        // flies without homing.
        if (target < 0) {
            return;
        }
        if (IsNetworkRemote) {
            int c = Mathf.FloorToInt((float)(PhotonNetwork.Time - networkTime) / Time.fixedDeltaTime);
            if (c > 0) {
                Debug.Log("Compensate missile lag " + c);
            }
            for (int i = 0; i < c; i++) {
                Move();
            }
        }

        Opponent t = OpponentManager.Instance.GetReplayOrRaceOpponentById(target);
        if (t != null) {
            _target = t.bike;
        }

        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording) {
            Record();
        }
    }

    private void FixedUpdate() {
        CheckLifeSpan();

        // Steering waits until _frameCount is no longer positive.
        if (_target && _frameCount <= 0) {

            float v;
            // distance magic
            float d;
            const float meterHeight = 3f;
            v = meterHeight;

            d = transform.InverseTransformPoint(_target.transform.position).z; // d is z distance (in meter, object positive direction is like the desired transform.forward)
            // When the target is within STOP_HOMING_AT_DISTANCE ahead, or is behind, the current
            // heading is held.
            if (d > STOP_HOMING_AT_DISTANCE) {
                Quaternion prev = transform.rotation;
                // Inair nav: projecting the look at point(on the current back of the car) steered to the target point forward. Aiming at the point in the car->target line that is nearest to the wheels plane.

                _nearest = Globals.Track.TrackInfo.NearestTrackSegment(transform.position, _nearest);
                transform.LookAt(Vector3.Lerp(_target.transform.position, Globals.Track.TrackInfo.Center(_nearest + 5), Mathf.Clamp01((d - BECOME_PRECISE_DISTANCE) / BECOME_PRECISE_DISTANCE)), LastHitNormal); // Look at with onFloor banking
                // Beyond twice BECOME_PRECISE_DISTANCE (80 m with defaults) the missile follows
                // the track centre five segments ahead. Closer in, it aims straight at the bike.
                if (d > BECOME_PRECISE_DISTANCE * 2f) {
                    transform.LookAt(Globals.Track.TrackInfo.Center(_nearest + 5), LastHitNormal); // Look at with onFloor banking
                } else {
                    transform.LookAt(_target.transform.position, LastHitNormal); // Look at with onFloor banking
                }

                // The turn rate rises as the target nears. The blend lerps from homingDampening to
                // homingNearDampening by 1 - d/120 with defaults. For example, d 60 gives 0.425,
                // and d of 120 or more gives 0.1.
                transform.rotation = Quaternion.Lerp(prev, transform.rotation, Mathf.Lerp(homingDampening, homingNearDampening, Mathf.Clamp01(1f - d / (v * BECOME_PRECISE_DISTANCE)))); // Dampening until base speed kicks in
            }
        }

        // A collision ends this step without moving.
        if (CheckCollision()) {
            return;
        }

        Move();
    }

}
