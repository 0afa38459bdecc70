/*
 * Provides the shared flight and hit logic for projectiles. Move advances the object along its
 * forward axis plus the sideways _offsetX, explodes it outside the track limit, keeps it hovering
 * above the floor, and explodes it when its timer runs out. CheckCollision sphere-casts ahead of
 * each step and handles bikes, mines, neon drones and track borders. Subclasses call OnEnable
 * first, then CheckCollision before Move each step.
 */
using System;
using UnityEngine;

public class MissileBase : ReplayItem
{
    public float speed;
    public float launcherSpeed;

    public Vector3 LastHitNormal => _lastHitNormal;
    public float height = 1.5f;
    public float timer = 3;
    public float offsetFront = 1;

    public float damageFactorForward = 0.7f;
    private float _timer;

    /// <summary>
    /// OnEnable overwrites this with 1, so after each enable exactly one check is skipped.
    /// </summary>
    protected int _frameCount = 3;

    public Vector2 aiDropTimeMinMax;

    [Header("Settings controlled by AISettings")]
    public float collisionRadius = 0.3f;
    public float damageFactorSide = 0.4f;
    public LayerMask collisionMask;

    public SimpleAudioEvent launch;
    Vector3 _lastHitNormal = Vector3.up;

    protected float _offsetX;

    public static event Action onPlayerMissileHitMine;

    protected virtual void OnEnable()
    {
        _timer = timer;
        _frameCount = 1;
    }

    public bool CheckCollision()
    {
        if (_frameCount > 0) //Missiles just fired wont check for collision in a couple frames in order to not collide with themselves
        {
            _frameCount--;
            return false;
        }

        // Casts one step's travel plus 1 unit: a combined 360 km/h is 100 units per second, so a
        // 0.02 s step casts 3 units. Replay plays no hits.
        if (PickupManager.Instance.CurrentState != PickupManager.State.Replay && Physics.SphereCast(new Ray(transform.position, transform.forward),
            collisionRadius,
            out RaycastHit hit,
            1f + (launcherSpeed + speed) / 3.6f * Time.deltaTime,
            collisionMask))
        {
            var bikeTarget = hit.collider.GetComponentInParent<BikeEngine>();
            if (bikeTarget)
            {
                // The firing bike is ignored for 200 frames after the spawn.
                if (bikeTarget.Controller.playerdID == playerID && PickupManager.Instance.frame - spawnFrame < 200)
                {
                    return false;
                }

                var colliderOffsetFromMiddle = hit.collider.transform.InverseTransformDirection(hit.normal);
                // Turns the hit normal into an angle around the bike: a normal pointing forward
                // gives 360, backward 180, right 270 and left 90, because a negative x flips 270
                // to 90.
                float missileHitPositionAngle = 360 - Mathf.Acos(colliderOffsetFromMiddle.z) * Mathf.Rad2Deg;

                if (colliderOffsetFromMiddle.x < 0)
                {
                    missileHitPositionAngle = 360 - missileHitPositionAngle;
                }

                bikeTarget.WeaponHit(energyDamage, Pickup.Missile, missileHitPositionAngle, playerID, () =>
                {
                    // The player's bike takes half the side damage factor.
                    bikeTarget.MissileCollision(networkId, networkTime, damageFactorForward, (bikeTarget == OpponentManager.Instance.Player.bike ? 0.5f : 1) * damageFactorSide, dropSpeedPercentage);

                }, 0.3f);

                transform.position = bikeTarget.transform.TransformPoint(Vector3.forward * 3f);
                Explode( bikeTarget.transform, bikeTarget);

                //inform origin player, missile hit
                if (Globals.GameType == GameType.MultiPlayer && IsNetworkOwned)
                {
                    PickupManager.Instance.TriggerNetworkInformHit(networkId, networkTime, bikeTarget.Controller.playerdID);
                }

                return true;
            }

            var mine = hit.collider.GetComponent<Mine>();

            if (mine)
            {
                mine.Explode();

                if (ownedByPlayer && onPlayerMissileHitMine != null)
                {
                    onPlayerMissileHitMine();
                }

                // A missile that hits a mine is deactivated without its own explosion.
                gameObject.SetActive(false);
                return true;
            }

            var neonDrone = hit.collider.GetComponent<NeonDrone>();

            if (neonDrone != null)
            {
                neonDrone.Explode();

                Explode();
                return true;
            }

            if (hit.collider.gameObject.layer == Track.TrackBorderLayer)
            {
                transform.position = hit.point;
                Explode();
                return true;
            }
        }

        return false;
    }

    protected void Move()
    {
        if (Globals.Track == null)
        {
            gameObject.SetActive(false);
            return;
        }
        Vector3 previousFrame = this.transform.position;

        transform.Translate(_offsetX, 0f, (launcherSpeed + speed) / 3.6f * BikeAnimationController.ScaledfixedDeltaTime, Space.Self);

        // Restores the last position inside the limit before exploding, and the explosion is
        // scaled to 2.
        if (!Track.InsideTrackLimit(transform.position))
        {
            transform.position = previousFrame;
            var newEx = Explode();
            if (newEx != null)
            {
                newEx.localScale = 2 * Vector3.one;
            }

            return;
        }

        if (Track.OnFloor(transform.position, transform.up, out RaycastHit hit))
        {
            // Sets forward to the right axis crossed with the floor normal, so the missile lies
            // flat along the surface.
            transform.LookAt(transform.position + Vector3.Cross(transform.right, hit.normal),  hit.normal);

            _lastHitNormal = hit.normal;
            
            // Follows 99% of the measured floor distance but never drops below height: with height
            // 1.5, a distance of 5 gives 4.965 and a distance of 0.5 gives 1.5.
            float height = Mathf.Max(this.height, Mathf.Lerp(this.height, hit.distance, 0.99f)); //Missile is not to get too far off the track
            transform.position = hit.point + height * transform.up;
        }

        _timer -= BikeAnimationController.ScaledfixedDeltaTime;
        if (_timer < 0)
        {
            Explode();
        }
    }
}
