/*
 * Drives a networked rider's IK pose. The bike that is the local main bike writes its camera look
 * target each frame into its photon observer state, plus hand positions and rotations when VR is
 * active. On other bikes, the IK override transforms are damped toward the values in that state.
 * All of this runs only while `_animateBiker` is set. `OnEnterState` sets it in multiplayer for
 * the "startline" and "endofrace" game states. `Start` applies the current state once and then
 * subscribes to later changes. Debug fields can replace the VR input with scene transforms or
 * saved values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;
using Meltetor.VR;
using Meltetor.StateMachines;

namespace Meltetor 
{
    public class IKCharacterAnimator : JMonoBehaviour, IStateListener
    {
        private BikeEngine _bike;
        private IKPoseCharacter _ik;
        /// <summary>
        /// Cached once in `Start`. It is true only when an `IVRRendering` service is registered and
        /// reports VR.
        /// </summary>
        private bool _isVr;
        private Transform _helper;
        /// <summary>
        /// Gates all work in `Update`. Outside serialized setup, it is changed only by
        /// `OnEnterState`.
        /// </summary>
        [SerializeField] private bool _animateBiker;

        /// <summary>
        /// These Euler offsets, in degrees, are multiplied on the right of each controller
        /// rotation. The offset therefore applies in the controller's local frame before the
        /// rotation is sent.
        /// </summary>
        [SerializeField] private Vector3 _leftHandRotation;
        [SerializeField] private Vector3 _rightHandRotation;

        /// <summary>
        /// This height threshold is in this transform's local space. If the higher received hand is
        /// above it, arms blend fully; otherwise they blend not at all. Example: hands at y 0.8 and
        /// 1.2 with threshold 1 give max 1.2 &gt; 1, so `blendArms` = 1.
        /// </summary>
        [SerializeField] private float _blendArmHeight = 1;

        /// <summary>
        /// Lerp fraction applied once per `Update` to the head look target. With 0.1, each frame
        /// closes 10% of the remaining gap, so the convergence speed depends on frame rate.
        /// </summary>
        public float damp = 0.1f;
        /// <summary>
        /// The same per-frame fraction, used for hand positions (Lerp) and hand rotations (Slerp).
        /// </summary>
        public float dampArms = 0.3f;

        [Header("Debug")]
        [SerializeField] public bool useDebug;
        /// <summary>
        /// When set while `useDebug` is off, the latest VR hand values are copied into the debug
        /// fields. They can later be replayed by turning `useDebug` on.
        /// </summary>
        [SerializeField] public bool savePos;
        [SerializeField] public Vector3 lPosDebug,   rPosDebug;
        [SerializeField] public Quaternion lRotDebug, rRotDebug;
        [SerializeField] public Transform _leftHandDebug, _rightHandDebug, _headDebug;
        
        void Start()
        {
            _isVr = JServices.Exists<IVRRendering>() && JServices.Get<IVRRendering>().IsVR;
            _ik = GetComponent<IKPoseCharacter>();
            _bike = GetComponentInParent<BikeEngine>();
            // Without a parent `BikeEngine`, the component removes itself. The early return means
            // no state listener is registered.
            if(_bike == null)
            {
                Destroy(this);
                return;
            }

            var sm = StateManager.Instance.GetStateMachine("game");

            // Only multiplayer bikes subscribe to the game state machine. In other modes
            // `_animateBiker` keeps its serialized value.
            if(_bike != null && Globals.GameType == GameType.MultiPlayer)
            {
                //set initial state
                if(sm.CurrentStateId == "startline")
                {
                    OnEnterState(sm.CurrentState);
                }

                sm.AddListener(this);
            }

        }


        void Update()
        {
            if(_animateBiker)
            {
                if(_bike == Globals.MainBike)
                {
                    // The look target is a point 10 units ahead of the camera, converted to this
                    // rider's local space. Remote copies can then replay it relative to their own
                    // transform.
                    _bike.photonObserver.state.look = transform.InverseTransformPoint(Globals.Camera.transform.TransformPoint(10f * Vector3.forward));
                    if (_isVr)
                    {
                        // Hand positions are converted to local space. The rotations in the next
                        // lines stay in world space, and receivers apply them that way.
                        var lp = transform.InverseTransformPoint(VRHandedInputSelector.Instance.LeftHandPosition.position);
                        var rp = transform.InverseTransformPoint(VRHandedInputSelector.Instance.RightHandPosition.position);
                        var lr = VRHandedInputSelector.Instance.LeftHandPosition. rotation * Quaternion.Euler(_leftHandRotation);
                        var rr = VRHandedInputSelector.Instance.RightHandPosition. rotation * Quaternion.Euler(_rightHandRotation);
                        _bike.photonObserver.state.leftHand = lp;
                        _bike.photonObserver.state.rightHand = rp;
                        _bike.photonObserver.state.leftHandRot = lr;
                        _bike.photonObserver.state.rightHandRot = rr;
                        if (savePos && !useDebug)
                        {
                            lPosDebug = lp;
                            rPosDebug = rp;
                            lRotDebug = lr;
                            rRotDebug = rr;
                        }
                    }
                    // Debug mode runs after the VR block, so its values overwrite whatever VR
                    // wrote this frame.
                    if (useDebug)
                    {
                        // With debug transforms assigned, values are captured live from them; hand
                        // positions are taken as `localPosition` without conversion. Without them,
                        // the stored debug fields (saved or set in the inspector) are replayed.
                        if (_leftHandDebug)
                        {
                            lPosDebug = _leftHandDebug.localPosition;
                            rPosDebug = _rightHandDebug.localPosition;
                            lRotDebug = _leftHandDebug.rotation * Quaternion.Euler(_leftHandRotation);
                            rRotDebug = _rightHandDebug.rotation * Quaternion.Euler(_rightHandRotation);
                        }
                        _bike.photonObserver.state.leftHand = lPosDebug;
                        _bike.photonObserver.state.rightHand = rPosDebug;
                        _bike.photonObserver.state.leftHandRot = lRotDebug;
                        _bike.photonObserver.state.rightHandRot = rRotDebug;
                        // This reads `_headDebug` unconditionally, so it must be assigned whenever
                        // `useDebug` is on.
                        _bike.photonObserver.state.look = transform.InverseTransformPoint(_headDebug.TransformPoint(10f * Vector3.forward));
                        return;
                    }
                }
                else 
                {
                    // Remote riders are updated only while the body IK is blended in and override
                    // 13 exists. Override 13 receives the look target, 5 the left hand and 6 the
                    // right hand.
                    if(_ik.blendBody > 0 && _ik.realtimeOverrides[13])
                    {
                        _ik.realtimeOverrides[13].localPosition = Vector3.Lerp(_ik.realtimeOverrides[13].localPosition, _bike.photonObserver.state.look, damp);
                        _ik.realtimeOverrides[5].localPosition = Vector3.Lerp(_ik.realtimeOverrides[5].localPosition, _bike.photonObserver.state.leftHand, dampArms);
                        _ik.realtimeOverrides[6].localPosition = Vector3.Lerp(_ik.realtimeOverrides[6].localPosition, _bike.photonObserver.state.rightHand, dampArms);
                        // Rotations are written as world rotations, matching the world-space
                        // values the main bike sends.
                        _ik.realtimeOverrides[5].rotation = Quaternion.Slerp(_ik.realtimeOverrides[5].rotation, _bike.photonObserver.state.leftHandRot, dampArms);
                        _ik.realtimeOverrides[6].rotation = Quaternion.Slerp(_ik.realtimeOverrides[6].rotation, _bike.photonObserver.state.rightHandRot, dampArms);
                        _ik.blendArms = Mathf.Max(_bike.photonObserver.state.leftHand.y, _bike.photonObserver.state.rightHand.y) > _blendArmHeight ? 1 : 0;
                    }
                }
            }
        }

        /// <summary>
        /// `StateManager.Exists` avoids touching the singleton after it is gone, for example during
        /// scene teardown.
        /// </summary>
        void OnDestroy()
        {
            if(StateManager.Exists)
            {
                StateManager.Instance.GetStateMachine("game").RemoveListener(this);
            }
            if(_helper != null)
            {
                Destroy(_helper.gameObject);
            }
        }


        /// <summary>
        /// Called by the game state machine on each state change, and once from `Start`. Any state
        /// other than the two listed turns animation off. Body blending is forced only for
        /// multiplayer bikes that are not bots; other bikes keep their current `blendBody`.
        /// </summary>
        public void OnEnterState(SingleState state)
        {
            _animateBiker = state.Id == "startline" || state.Id == "endofrace";

            if(_bike.currentType == BikeEngine.BikeType.Multi && !_bike.photonObserver.bot)
            {
                _ik.blendBody = _animateBiker ? 1 : 0;
            }
        }
    }
}
