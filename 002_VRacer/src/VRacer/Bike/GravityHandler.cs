/*
 * Keeps a bike on the road surface and tracks its vertical motion. Init records whether the bike
 * is the player and stores the floor mask and border layer. Each step, SnapToFloor casts down from
 * above the bike and either settles it onto the surface, aligning position and rotation with
 * damping, or marks it airborne. Apply then accumulates downward speed while it is falling. The
 * mutable State is copied on both GetState and SetState, so saved snapshots and the live state
 * never share an instance.
 */
using System;
using UnityEngine;

namespace VRacer.Bike
{
    [Serializable]
    public class GravityHandler : IState
    {
        private bool _isPlayer;
        #region Public Fields
        public float gravity = 60f;
        /// <summary>
        /// Largest height above the surface, less half the sideways tilt term, at which the bike
        /// still counts as on the ground.
        /// </summary>
        public float inAirLimit = 0.1f;
        /// <summary>
        /// Lerp and slerp factors applied once per SnapToFloor call; 1 snaps fully to the surface.
        /// </summary>
        public float positionAdjustDamp = 1.0f;
        public float rotationAdjustDamp = 1.0f;
        public float rotationGoingDownAdjustDamp = 0.01f;
        [SerializeField]
        private State _state = new State();
        #endregion

        [SerializeField]
        private UnityEngine.LayerMask _floorMask;
        [SerializeField]
        private UnityEngine.LayerMask _borderMask;
        private int _borderLayer;

        [Serializable]
        public class State
        {
            public float verticalSpeed;
            // Whether the bike is on the ground.
            public bool onGround;

            /// <summary>
            /// Drives Apply and Grounded; it is cleared on landing and, on a miss, set only while
            /// the bike's up still points upward.
            /// </summary>
            public bool falling;
            public bool roadIsGoingDown; // The bike is going down a slope.
            public float downAngle;

            public State Clone()
            {  
                return new State() { verticalSpeed = verticalSpeed, falling = falling, onGround = onGround, roadIsGoingDown = roadIsGoingDown, downAngle = downAngle };
            }
        }
        private RaycastHit _lastHit;

        public object GetState()
        {
            return _state.Clone();
        }

        public void SetState(object state)
        {
           _state = (state as State)?.Clone();
        }

        public float VerticalSpeed => _state.verticalSpeed;

        /// <summary>
        /// Derived from falling rather than onGround, so it stays true after a miss while up.y is
        /// 0.1 or less.
        /// </summary>
        public bool Grounded => !_state.falling;

        public void Init(Transform transform, LayerMask mask, int borderLayer)
        {
            _state = new State();
            _isPlayer = transform.GetComponent<BikeEngine>().currentType == BikeEngine.BikeType.Player;
            _floorMask = mask;
            _borderMask = (LayerMask)(1 << borderLayer);
            _borderLayer = borderLayer;
        }

        /// Accelerate the bike downwards while it is falling.
        public void Apply()
        {
            if (_state.falling)
            {
                _state.verticalSpeed -= gravity * Time.deltaTime;
            }
        }
        /// <summary>
        /// The cast starts 10 units above the bike along its up and reaches 20, so it finds
        /// surfaces up to 10 units below the bike and none more than 10 above.
        /// </summary>
        const float UPFROMBIKE = 10;
        const float DOWNDISTANCE = 20;

        /// Test if the bike is on the ground, if it is on the ground, correct the height and adjust the angle.
        public bool SnapToFloor(Transform tr, out Vector2 hitGroundInfo)
        {
            const float borderJumpMargin = 0.0001f;

            hitGroundInfo = Vector2.zero;

            if (Physics.Raycast(tr.position + UPFROMBIKE * tr.up, -tr.up, out RaycastHit hit, DOWNDISTANCE, _floorMask))
            {
                // For the player on a non-border surface, a second 0.1-unit cast from just beneath
                // the hit point looks for another floor surface directly below, and that lower
                // surface is used if present.
                if (_isPlayer && hit.collider.gameObject.layer != _borderLayer && Physics.Raycast(hit.point - borderJumpMargin * tr.up, -tr.up, out RaycastHit other, 0.1f, _floorMask))
                {
                    hit = other;
                }


                var rtri = hit.collider.GetComponent<PhysicsMeshWithSmoothNormals>();
                var normal = rtri != null ? rtri.SmoothedNormal(hit) : hit.normal;
                // A surface more than 60 degrees from the bike's up (dot below 0.5) is reported as
                // a hit without moving the bike or changing its state.
                if (Vector3.Dot(tr.up, normal) < 0.5)
                {
                    _lastHit = hit;
                    return true;
                }
                hit.normal = normal;                
                // adjustZ grows as the surface tilts sideways relative to forward. Half of it is
                // taken off the height, so such a surface counts as ground from slightly higher,
                // and above 0.2 the position and rotation corrections are applied twice.
                float adjustZ = Mathf.Abs(Vector3.Cross(tr.forward, hit.normal).y);
                float w = Vector3.Dot(tr.position - hit.point, hit.normal) - adjustZ * 0.5f;
                _state.onGround = w < inAirLimit;
                if (_state.onGround)
                {
                    tr.position = Vector3.Lerp(tr.position, hit.point, positionAdjustDamp);
                    if (adjustZ > 0.2f)
                    {
                        tr.position = Vector3.Lerp(tr.position, hit.point, positionAdjustDamp);
                    }

                    // Forward projected onto the surface, perpendicular to the bike's right axis.
                    var normalForward = Vector3.Cross(tr.right, hit.normal).normalized;
                    if (_state.falling)
                    {
                        // Filled only on the landing call: x is the vertical speed at impact and y
                        // the pitch change in degrees.
                        hitGroundInfo = new Vector2(_state.verticalSpeed, Vector3.Angle(tr.forward, normalForward));
                    }

                    var r0 = tr.rotation;

                    _state.downAngle = Vector3.Dot(tr.forward, normalForward);
                    // downAngle is the cosine between current and surface forward, so the 0.9999
                    // bound excludes an almost flat change.
                    _state.roadIsGoingDown = Vector3.Dot(tr.right, Vector3.Cross(tr.forward, normalForward)) > 0 && _state.downAngle < 0.9999f;

                    tr.LookAt(tr.position + normalForward, hit.normal);

                    var r1 = tr.rotation;

                    // Landing aligns fully; otherwise the factor is rotationGoingDownAdjustDamp on
                    // a downward slope and rotationAdjustDamp elsewhere. With the defaults 0.01
                    // and 1, a descending bike turns only 1% of the way per call.
                    tr.rotation = Quaternion.Slerp(r0, r1, _state.falling ? 1 : _state.roadIsGoingDown ? rotationGoingDownAdjustDamp : rotationAdjustDamp);

                    if (adjustZ > 0.2f)
                    {
                        tr.rotation = Quaternion.Slerp(tr.rotation, r1, rotationAdjustDamp);
                    }

                    _state.verticalSpeed = 0;
                    _state.falling = false;

                    _lastHit = hit;

                    return true;
                }
            }

            // Reached on a miss or when the surface lies above inAirLimit; the bike starts falling
            // only if its up still points upward (y above 0.1).
            _state.onGround = false;
            _state.falling = tr.up.y > 0.1f;

            return false;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(_lastHit.point, 0.1f);
            Gizmos.DrawLine(_lastHit.point, _lastHit.point + _lastHit.normal);
        }
    }
}
