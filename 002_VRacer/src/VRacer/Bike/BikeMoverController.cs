/*
 * Moves one bike each frame through a hidden Helper transform that holds the next pose before it
 * reaches the root. ComputeMove copies the root pose into Helper, applies gravity, advances and
 * steers it from the gears speed and bank input, blends the heading toward the last bounce
 * velocity, nudges AI bikes around the main bike, runs an optional modifier and snaps to the
 * floor. WallCollision then lets the Mover push Helper out of walls and bikes, cuts speed, raises
 * events and haptics, and updates bobbing, in-air pitch and shake acceleration from the grounded
 * result ComputeMove stored. DoMove writes Helper's pose to the rigidbody or transform.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Meltetor;
using Meltetor.VR;

namespace VRacer.Bike

{
    public class BikeMoverController : JMonoBehaviour
    {
        /// <summary>
        /// The moved bike object; Awake takes its Rigidbody, and its first child is the visual that
        /// Floatation offsets vertically.
        /// </summary>
        public Transform root;

        /// <summary>
        /// floor goes to the gravity handler, while walls and bikes go to the Mover's capsule
        /// tests.
        /// </summary>
        public LayerMask floor;
        public LayerMask walls;
        public LayerMask bikes;
        public int borderLayer;
        public CapsuleCollider capsule;
        public Mover _mover;
        public GravityHandler _gravity;
        public AnimationCurve frictionCurve;
        public UnityEvent onHitWall;
        public UnityEvent onBikeCollision;
        /// <summary>
        /// Receives _hitGroundInfo from the gravity handler's floor snap.
        /// </summary>
        public UnityEvent<Vector2> onHitGround;

        /// <summary>
        /// x is the speed factor kept after a head-on wall hit, y after a hit at 90 degrees or
        /// more; WallCollision interpolates between them by hit angle.
        /// </summary>
        [SerializeField] private Vector2 _wallCollisionSpeedReduction;

        /// <summary>
        /// Speed multiplier for the player when the Mover reports a penetration; 0.9 removes a
        /// tenth of the speed per event.
        /// </summary>
        [SerializeField] private float _bikeCollisionSpeedReduction = 0.9f;


        // For animation
        public float inTheAirRotationAngle = 10;
        /// <summary>
        /// Peak vertical bob of the visual child at standstill; Floatation shrinks it as speed
        /// rises.
        /// </summary>
        public float floatationAmplitude = 0.05f;
        /// <summary>
        /// Angular rate fed to the cosine per second of Time.time, so 0.5 gives one full bob about
        /// every 12.6 seconds.
        /// </summary>
        public float floatationTime = 0.5f;
        public float bikeToBikeCollisionAbsoption = 0.9f;

        [SerializeField, Header("Debug")]
        private bool _draw = false;
        [SerializeField]
        private float _drawLength = 0.5f;
        [SerializeField]
        private int _drawCount;

        [SerializeField]
        private InternalState _debugState;

        [SerializeField]
        bool _debugPause = false;

        private Transform _helper;
        /// <summary>
        /// Created on first access and kept across scene loads, so it has to be destroyed
        /// explicitly, which OnDestroy does; the Mover also edits it as its future pose.
        /// </summary>
        public Transform Helper
        {
            get
            {
                if (_helper == null)
                {
                    _helper = new GameObject("Helper").transform;
                    DontDestroyOnLoad(_helper.gameObject);
                }
                return _helper;
            }
        }

        /// <summary>
        /// Set by wall hits; ComputeMove steers the heading toward this velocity for half a second
        /// after _lastCollisionTime.
        /// </summary>
        [SerializeField] private Vector3 _velocityFromLastCollision;

        [SerializeField] private float _lastCollisionTime;

        /// <summary>
        /// Velocity derived from Helper's displacement in ComputeMove, then passed by reference to
        /// the Mover.
        /// </summary>
        [SerializeField] private Vector3 _velocity;

        #region Protected

        private Rigidbody _rb;
        private float _friction = 1;
        private float _floatationPhase;

        #endregion

        #region Acceleration

        /// <summary>
        /// Bike-space acceleration: x and y from the shaker, z from gears or turbo; filled only for
        /// the player in WallCollision and cleared by Init.
        /// </summary>
        protected Vector3 _localAcceleration;

        protected Vector3 LocalAcceleration => _localAcceleration;

        private Shake _bikeShaker;
        [SerializeField]

        private Gears _gears;

        #endregion

        private BikeEngine.BikeType _bikeType;

        #region Interface

        /// <summary>
        /// Debug snapshot of the pose, velocity, sub-states and the snap positions kept by the last
        /// ComputeMove.
        /// </summary>
        public object GetState()
        {
            return new InternalState
            {
                matrix = root.localToWorldMatrix,
                velocity = _velocity,
                moveState = (Mover.State)_mover.GetState(),
                gravityState = (GravityHandler.State)_gravity.GetState(),
                preSnap = _internalStateHelper.preSnap,
                postSnap = _internalStateHelper.postSnap
            };
        }

        private void Awake()
        {
            _rb = root.GetComponent<Rigidbody>();
            if (_rb != null)
            {
                // Interpolation is off here and is switched off again whenever ComputeMove skips a
                // frame.
                _rb.interpolation = RigidbodyInterpolation.None;
            }

            // Helper must start at the root pose before the Mover is initialized against it.
            Helper.position = root.position;
            Helper.rotation = root.rotation;

            _mover.Init(_rb.transform, Helper, capsule, walls, bikes);
            // Penetration events slow only the player bike and play a bike-to-bike haptic at the
            // reported angle.
            _mover.OnPenetrate += (angle) =>
            {
                if (_bikeType == BikeEngine.BikeType.Player)
                {
                    _gears.CurrentSpeed *= _bikeCollisionSpeedReduction;
                    onBikeCollision?.Invoke();
                    Haptics.Instance.PlayOneShot(Haptics.Event.VR_impactBikeToBike, 1, angle);
                }
            };
            _gravity.Init(transform, floor, borderLayer);

            // A random phase between 0 and 1 radian offsets each bike's bob so bikes do not move
            // in step.
            _floatationPhase = UnityEngine.Random.value;
        }

        private void OnDestroy()
        {
            if (_helper != null)
            {
                Destroy(_helper.gameObject);
            }
        }

        public Vector3 Velocity => _mover.Velocity;

        /// <summary>
        /// Sets the bike type that gates the player-only and AI-only branches, and names Helper
        /// after this object.
        /// </summary>
        public void Init(BikeEngine.BikeType type)
        {
            _localAcceleration = Vector3.zero;
            _bikeType = type;
            Helper.name = "_collisionHelper_" + name;
        }

        public void SetStill()
        {
            if (_rb)
            {
                _rb.Move(_rb.transform.position, _rb.transform.rotation);
            }
        }

        public void SetPosition(Vector3 pos, Quaternion rot)
        {
            if (_rb != null)
            {
                _rb.Move(pos, rot);
            }
            else
            {
                transform.SetPositionAndRotation(pos, rot);
            }
        }

        public void SetDetectCollision()
        {
            if (_rb)
            {
                // Uses the same race-or-multiplayer test as ComputeMove, so rigidbody contacts are
                // active only while bikes may move.
                _rb.detectCollisions = BikeEngine.globalState == BikeEngine.State.Race || Globals.GameType == GameType.MultiPlayer;
            }
        }

        /// <summary>
        /// Returns the gravity handler's grounded flag; afterwards Helper holds the proposed pose,
        /// and the root does not move until DoMove.
        /// </summary>
        public bool ComputeMove(float bankAmount, Action<Transform> modifier = null)
        {
            bool inRace = BikeEngine.globalState == BikeEngine.State.Race || Globals.GameType == GameType.MultiPlayer;
            // When paused, outside a race or with time stopped, nothing moves and Helper keeps its
            // previous pose.
            if (_debugPause || !inRace || Time.timeScale <= 0.0f)
            {
                if (_rb != null)
                {
                    _rb.interpolation = RigidbodyInterpolation.None;
                }
                return _gravity.Grounded;
            }

            if (root == null)
            {
                Debug.LogError("root is gone on " + name);
            }

            Helper.position = root.position;
            Helper.rotation = root.rotation;


            _gravity.Apply();

            var dec = 0.5f;
            // Fades from 1 right after a wall hit to 0 after dec seconds; 0.2 s after the hit
            // gives 1 - 0.2/0.5 = 0.6.
            float constantVelDamp = Mathf.Clamp01(1.0f - (Time.time - _lastCollisionTime) / dec);

            var wantedDir = Helper.forward;
            if (constantVelDamp > 0.0f)
            {
                // The bounce velocity is flattened into Helper's local XZ plane and normalized, so
                // only its horizontal direction is blended in.
                wantedDir = Vector3.Lerp(Helper.forward, Helper.TransformVector(Vector3.Scale(new Vector3(1.0f, 0.0f, 1.0f), Helper.InverseTransformVector(_velocityFromLastCollision))).normalized, constantVelDamp);
            }

            float dt = Time.deltaTime;

            // linear move along Z
            float translation = _gears.CurrentRawSpeed / 3.6f * dt;
            float turning = 1.0f;
            // Turn angle is the bank input times the gear max rotation speed and dt, with its sign
            // inverted; the 3.6 divisor above matches a km/h to m/s conversion, so a raw speed of
            // 36 moves 10 units per second.
            MathUtils.TranslateAndRotate(Helper, wantedDir, translation, -bankAmount * _gears.MaxRotationSpeed * dt * turning, _gears.Transmission, _bikeType == BikeEngine.BikeType.Player);


            // Velocity comes from the step Helper actually made; the gravity handler's vertical
            // speed is then added and Helper is re-placed from the root, keeping its new rotation.
            _velocity = (Helper.position - root.position) / dt;
            Vector3 vVelocity = _velocity + _gravity.VerticalSpeed * Vector3.up;
            Vector3 d = vVelocity * Time.deltaTime;
            Helper.position = root.position + d;

            // Avoid regular player
            if (_bikeType == BikeEngine.BikeType.AI)
            {
                // The main bike in this bike's local space: z is the distance ahead, x the lateral
                // offset.
                Vector3 playerPos = root.transform.InverseTransformPoint(Globals.MainBike.transform.position);
                if (playerPos.z < avoidSettings.detectionDistance && playerPos.z > 0 /* in front */ && Mathf.Abs(playerPos.x) < 1.5f /* too close from us */)
                {
                    // The slide grows with distance: with defaults 20 and 0.01 to 0.1, a player 10
                    // ahead gives 0.055 per frame, away from the player's side, not scaled by dt.
                    float side = Mathf.Lerp(avoidSettings.slideSideRange.x, avoidSettings.slideSideRange.y, playerPos.z / avoidSettings.detectionDistance);
                    Helper.Translate(-side * Mathf.Sign(playerPos.x), 0, 0, Space.Self);
                }

            }


            modifier?.Invoke(Helper);// custom modifications, in particular, collisions resolution from physix

            // Helper positions before and after the floor snap are kept for GetState.
            _internalStateHelper.preSnap = Helper.position;
            // WallCollision reads _grounded and _hitGroundInfo later in the frame.
            _grounded = _gravity.SnapToFloor(Helper, out _hitGroundInfo);

            _internalStateHelper.postSnap = Helper.position;
            return _gravity.Grounded;
        }

        private bool _grounded;
        private Vector2 _hitGroundInfo;

        /// <summary>
        /// Runs after ComputeMove: it resolves Helper through the Mover and uses the grounded
        /// result ComputeMove stored.
        /// </summary>
        public void WallCollision()
        {
            if (_mover.WallAndBikeCollision(ref _velocity, out float hitAngle, out bool bikeCollision, out Vector3 velocityFromCollision))
            {
                if (!bikeCollision)
                {
                    // Mathf.Lerp clamps its factor, so with (0.5, 0.9) a 45 degree hit keeps 0.7
                    // of the speed, and any hit at 90 degrees or more keeps 0.9.
                    _gears.CurrentSpeed *= Mathf.Lerp(_wallCollisionSpeedReduction.x, _wallCollisionSpeedReduction.y, Mathf.Abs(hitAngle) / 90.0f);
                    _lastCollisionTime = Time.time;
                    _velocityFromLastCollision = velocityFromCollision;
                }

                // Maps the signed angle to 0 to 360 for haptics; -30 becomes 330.
                var sideWallAngle = hitAngle;
                if (sideWallAngle < 0)
                    sideWallAngle = 360 + sideWallAngle;

                if (bikeCollision)
                {
                    if (_bikeType == BikeEngine.BikeType.Player)
                    {
                        Haptics.Instance.PlayOneShot(Haptics.Event.VR_impactBikeToBike, 1, sideWallAngle);
                    }
                    onBikeCollision?.Invoke();
                }
                else
                {

                    if (_bikeType == BikeEngine.BikeType.Player)
                    {
                        // Within 30 degrees of straight ahead counts as a head-on hit.
                        var front = Mathf.Abs(hitAngle) < 30;
                        JLog("Wall Collision " + sideWallAngle.ToString() + " front=" + front.ToString());
                        if (front) // collision from the front
                        {
                            Haptics.Instance.PlayOneShot(Haptics.Event.VR_impactHard, 1, sideWallAngle);
                        }
                        else
                        {
                            Haptics.Instance.PlayOneShot(Haptics.Event.VR_impactBikeToBike, 1, sideWallAngle);
                        }
                    }
                    onHitWall?.Invoke();
                }
                // Plays on every resolved collision, for player and AI bikes alike.
                Haptics.Instance.PlayOneShot(Haptics.Event.VR_impactMedium, 1, 0);

            }
            if (_grounded)
            {
                if (_hitGroundInfo.x < -15f) // min speed to scratch the bike
                    onHitGround?.Invoke(_hitGroundInfo);

                if (JServices.Get<IRaceReplayManager>().IsReplay)
                {
                    // During replay the visual child is pinned at the gear floor offset instead of
                    // bobbing.
                    root.GetChild(0).localPosition = _gears.gearSettings.floorOffset * Vector3.up;
                }
                else
                {
                    // Floatation
                    Floatation();
                }
            }
            else
            {
                // Airborne bikes pitch Helper around local X by inTheAirRotationAngle degrees per
                // second.
                Helper.Rotate(inTheAirRotationAngle * Time.deltaTime, 0.0f, 0.0f, Space.Self);
            }

            // Acceleration
            if (_bikeType == BikeEngine.BikeType.Player)
            {
                if (_bikeShaker == null)
                {
                    // Looked up lazily and retried each frame until a Shake is found.
                    _bikeShaker = GetComponentInChildren<Shake>();
                }

                if (_bikeShaker != null)
                {
                    _localAcceleration = _bikeShaker.shakeAcceleration;
                    // The forward part is replaced by gear acceleration, and turbo overrides it
                    // with twice its transmission value.
                    _localAcceleration.z = _gears.AccelerationSinceLastFrame;
                    if (_gears.TurboTransmission > 0.0f)
                    {
                        _localAcceleration.z = 2.0f * _gears.TurboTransmission;
                    }
                }
            }
        }

        public void DoMove()
        {
            // Applies the pose built by ComputeMove and WallCollision.
            SetPosition(Helper.position, Helper.rotation);
        }

        public void SnapToFloor()
        {
            // Snaps the root directly and skips Helper; bobbing updates only if a floor was found.
            if (_gravity.SnapToFloor(root, out _))
                Floatation();
        }

        private void Floatation()
        {
            // Amplitude falls with speed: 0.05 at rest, 0.025 at raw speed 20 and 0.0125 at 60.
            if (floatationAmplitude > 0.0f)
                root.GetChild(0).localPosition = (floatationAmplitude / (1 + _gears.CurrentRawSpeed / 20.0f)) * Mathf.Cos(floatationTime * Time.time + _floatationPhase) * Vector3.up;
        }

        #endregion

        #region Debug

        [Serializable]
        private class InternalState
        {
            public Matrix4x4 matrix;
            public Vector3 velocity;
            public Mover.State moveState;
            public GravityHandler.State gravityState;
            public Vector3 preSnap;
            public Vector3 postSnap;
        }

        private StateDebugger _stateDebugger;

        private void OnDrawGizmos()
        {
            if (_stateDebugger == null || !_draw)
                return;

            // A _drawCount of 0 draws every recorded state; otherwise only the last _drawCount are
            // drawn, so 100 states with _drawCount 10 start at index 90.
            var count = _drawCount == 0 ? 0 : _stateDebugger.Count - _drawCount;
            for (int i = count; i < _stateDebugger.Count; i++)
            {
                var matrix = ((InternalState)_stateDebugger.Get(i)).matrix;
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(matrix.GetPosition(), matrix.GetPosition() + _drawLength * (matrix.rotation * Vector3.forward));
                Gizmos.color = Color.red;
                Gizmos.DrawLine(matrix.GetPosition(), matrix.GetPosition() + _drawLength * (matrix.rotation * Vector3.right));
                Gizmos.color = Color.green;
                Gizmos.DrawLine(matrix.GetPosition(), matrix.GetPosition() + 2.0f * _drawLength * (matrix.rotation * Vector3.up));
            }

            // Shows the first drawn state in the inspector.
            _debugState = (InternalState)_stateDebugger.Get(_drawCount == 0 ? 0 : _stateDebugger.Count - _drawCount);
            _mover.OnDrawGizmos();
            _gravity.OnDrawGizmos();
        }

        #endregion

        /// <summary>
        /// Tuning for AI bikes sliding around the main bike in ComputeMove.
        /// </summary>
        [Serializable]
        public class PlayerAvoidance
        {
            public float detectionDistance = 20;
            public Vector2 slideSideRange = new Vector2(0.01f, 0.1f);


        }
        public PlayerAvoidance avoidSettings;

        /// <summary>
        /// A reused holder for the pre-snap and post-snap positions copied into each GetState
        /// snapshot.
        /// </summary>
        private InternalState _internalStateHelper = new InternalState();
    }
}
