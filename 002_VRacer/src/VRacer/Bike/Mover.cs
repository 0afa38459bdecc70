/*
 * Resolves a bike's proposed pose against walls and other bikes. Each frame the controller moves a
 * helper (_future); WallAndBikeCollision measures the step from the body transform (_current),
 * runs capsule tests on the environment layers and pushes the helper out by the returned
 * correction. On a wall hit it also computes a signed hit angle, a mirrored bounce velocity and a
 * yaw toward the track direction. That yaw is stored in State.autoRotation and fed into the
 * helper's rotation a fraction per call, and DoMove copies the helper pose to the rigidbody or
 * transform.
 */
using System;
using Meltetor;
using UnityEngine;

namespace VRacer.Bike
{
    [Serializable]
    public class Mover : CapsuleMover, IState
    {
        public float collisionAbsorption = 0.9f;
        public float controlRecoveryTime = 0.5f;
        public float frontCollisionControlRecoveryTime = 1.0f;
        public float bikeCollisionControlRecoveryTime = 1.0f;

        public float bikeControlAfterWallHit = 0.1f;

        public float bikeControlAfterBikeHit = 0.7f;
        /// <summary>
        /// The fraction of the remaining autoRotation applied per call; 0.2 turns 6 of 30 degrees
        /// and leaves 24.
        /// </summary>
        public float autoRotationDampening = 0.2f;

        /// <summary>
        /// Degrees the recovery heading is turned away from the wall beyond the track direction.
        /// </summary>
        public float bounceAngle = 5.0f;

        private float _sphereCastOffset = 0.1f;

        private RaycastHit _lastHitDebug;
        private Vector3 _lastCorrectionDebug;

        LayerMask _environment;
        LayerMask _bikes;
        Rigidbody _rb;

        [SerializeField, Header("Debug")]
        private float _controlRecoveryTime = 0.0f;
        public bool stepDebug = false;

        [Serializable]
        public class State
        {
            public float autoRotation;
            public State Clone()
            {
                return new State()
                {
                    autoRotation = autoRotation,
                };
            }
        }

        private State _state = new State(); // internal

        /// <summary>
        /// Copies are handed out and taken in, so callers never share the live State.
        /// </summary>
        public object GetState()
        {
            return _state.Clone();
        }

        public void SetState(object state)
        {
            _state = (state as State)?.Clone();
        }

        /// <summary>
        /// rb becomes the current pose and helper the future pose that collision resolution edits;
        /// any previous auto-rotation is cleared.
        /// </summary>
        public void Init(Transform rb, Transform helper, CapsuleCollider capsuleCollider, LayerMask environment, LayerMask bikes)
        {
            _state = new State();
            _environment = environment;
            _bikes = bikes;
            _capsule = capsuleCollider;
            _current = rb;
            _rb = rb.GetComponent<Rigidbody>();
            _future = helper;
        }

        public void Impact()
        {
        }

        /// <summary>
        /// Drops the component along t's local up axis, giving a vector flat in the bike's own
        /// plane.
        /// </summary>
        Vector3 RemoveY(Vector3 v, Transform t)
        {
            return t.TransformVector(Vector3.Scale(new Vector3(1,0,1), t.InverseTransformVector(v)));
        }

        public bool WallAndBikeCollision(ref Vector3 velocity, out float hitAngle, out bool bikeCollision, out Vector3 velocityFromCollision)
        {
            var changed = false;
            bikeCollision = false;
            hitAngle = 0.0f;
            velocityFromCollision = Vector3.zero;

            // The step proposed for this frame, from the current pose to the future pose.
            var pos = _future.position - _current.position;
            var rot = _future.rotation;

            if (stepDebug)
                Debug.Log("StepDebug");

            wallHit = CapsuleHit(out RaycastHit hit, out Vector3 f, out float penetrationDepth, _environment);
            // With no wall but a bike overlap, the bike collision is flagged and the environment
            // is tested again.
            if (!wallHit && bikeHit)
            {
                JLogBase.Log("BikeHit", typeof(Mover));
                bikeCollision = true; // bike overlap

                changed = true;
                wallHit = CapsuleHit(out hit, out f, out penetrationDepth, _environment);
            }

            if (wallHit)
            {
                _lastCorrectionDebug = f;
                _lastHitDebug = hit;

                // we don't want hit on top
                var wallNormal = RemoveY(hit.normal, _current).normalized;
                // 0 means driving straight into the wall and 90 a side hit; the angle is negative
                // when the wall lies to the left, so a wall on the right gives +90.
                hitAngle = Vector3.Angle(-wallNormal, _current.forward);
                if (Vector3.Dot(-wallNormal, _current.right) < 0.0f)
                {
                    hitAngle = -hitAngle;
                }

                // Compute velocity resulting from the collisions
                // we don't want hit on top
                var v = RemoveY(pos, _current);
                // The flattened step mirrored off the wall, per second, becomes the bounce
                // velocity the controller steers toward.
                velocityFromCollision = Vector3.Reflect(v, wallNormal) / Time.deltaTime;

                // Samples the track direction here, resamples 3 along it in the sense that matches
                // the bike's heading, then flattens it and flips it to point the way the bike
                // faces.
                var trackDirection = Globals.Track.GetTrackDirection(_current.position, 0);
                trackDirection = _current.InverseTransformDirection(trackDirection );
                trackDirection = Globals.Track.GetTrackDirection(_current.position,( trackDirection.z>0f?1:-1)*3);
                trackDirection = _current.InverseTransformDirection(trackDirection);
                
                trackDirection.y = 0f;
                trackDirection = trackDirection.normalized;
                if (trackDirection.z < 0.0f)
                {
                    trackDirection *= -1.0f;
                }

                // Turns by bounceAngle away from the wall: a normal pointing to the bike's right,
                // which means a wall on its left, yaws right.
                trackDirection = Quaternion.Euler(0, (_current.InverseTransformDirection(wallNormal).x > 0f ? 1 : -1) * bounceAngle, 0) * trackDirection;

                var dir = _current.TransformDirection(trackDirection);
                _state.autoRotation = Vector3.SignedAngle(rot * Vector3.forward, dir, _current.up);

                // A wall hit takes precedence, so bikeCollision is reported only for a bike
                // overlap with no wall.
                bikeCollision = false;
                changed = true;
            }

            // Above 1 degree, a dampened share of the turn is applied and the rest decays; below
            // it, nothing more is applied.
            if (Mathf.Abs(_state.autoRotation) > 1.0f)
            {
                rot = rot * Quaternion.Euler(0, autoRotationDampening * _state.autoRotation, 0);
                _state.autoRotation = (1.0f - autoRotationDampening) * _state.autoRotation;
            }

            // The capsule correction f is added whether or not a hit was found.
            _future.position = _future.position + f;
            _future.rotation = rot;

            _lastVelocity = velocity;

            // True when a wall was hit or a bike overlap was detected.
            return changed;
        }

        public void DoMove()
        {
            if (_rb)
            {
                _rb.Move(_future.position, _future.rotation);
            }
            else
            {
                _current.position = _future.position;
                _current.rotation = _future.rotation;
            }
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_lastHitDebug.point, 0.1f);
            Gizmos.DrawLine(_lastHitDebug.point, _lastHitDebug.point + _lastHitDebug.normal);
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(_lastHitDebug.point, _lastHitDebug.point + _lastCorrectionDebug);

            var l = 0.2f;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(_current.position, _current.position + l * _current.right);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(_current.position, _current.position + l * _current.up);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(_current.position, _current.position + l * _current.forward);
        }
    }

}
