/*
 * Decides how the user points at UI in VR and writes that choice into the VRInputModule's
 * rayTransform and joyPadClickButton. Head pointing uses a ray fixed to the camera when forced or
 * when neither hand is active. Finger pointing is used while a hand's pointer touches a finger
 * canvas. Otherwise the distant ray comes from the hand whose UI trigger was last released. Start
 * subscribes to each VRPointer's canvas, press and release events, which forward finger clicks
 * through the module's force flags. Update picks the mode each frame and SetActiveController
 * applies it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meltetor.VR
{
    public class VRHandedInputSelector : JMonoSingleton<VRHandedInputSelector>
    {
        public bool enableDistantPointing = true;
        public bool enableFingerPointing = true;

        public VRInput.Button leftUITriggerButton = VRInput.Button.PrimaryIndexTrigger;
        public VRInput.Button rightUITriggerButton = VRInput.Button.SecondaryIndexTrigger;
        public bool forceHeadPointing = false;
        public float viewAngle = 20;

        /// <summary>
        /// Layers assigned to hand renderers by RefreshHandsVisibility: invisible while head
        /// pointing is forced, visible otherwise.
        /// </summary>
        public int handVisibleLayer = 5;
        public int handInvisibleLayer = 4;

        /// <summary>
        /// Grace before finger pointing is dropped. It is reset to 1 while any finger touches a
        /// canvas and counted down on each update with no touch. The controller is cleared once it
        /// goes below zero, so two consecutive untouched updates are needed.
        /// </summary>
        private int _deactivateFingersDelay = 1;

        private VRInputModule m_InputModule;

        public VRInput.Button[] joypadValidationButtons;

        public Transform leftHandAnchor;
        public Transform rightHandAnchor;
        public Camera view;

        private HandAnimationController _leftHandAnimation;
        private HandAnimationController _rightHandAnimation;

        public HandAnimationController RightHandAnimation => _rightHandAnimation;

        public HandAnimationController LeftHandAnimation => _leftHandAnimation;

        private Transform _viewRay;

        public Transform ViewRay => _viewRay;

        private VRPointer _leftPointer;
        private VRPointer _rightPointer;

        private bool _leftPointerOnFingerCanvas = false;
        private bool _rightPointerOnFingerCanvas = false;

        private VRInput.Controller _activeRayController;
        private VRInput.Controller _activeFingerController = VRInput.Controller.None;
        /// <summary>
        /// Acts only on a real change: it reapplies the pointer setup and raises
        /// OnPrimaryHandChanged.
        /// </summary>
        protected VRInput.Controller ActiveController
        {
            set
            {
                if (_activeRayController != value)
                {
                    _activeRayController = value;
                    SetActiveController();
                    if(OnPrimaryHandChanged != null)
                        OnPrimaryHandChanged.Invoke();
                }
            }
        }

        public event Action OnPrimaryHandChanged;

        public VRPointer LeftPointer => _leftPointer;
        public VRPointer RightPointer => _rightPointer;
        /// <summary>
        /// A finger touch overrides the ray hand, but only while finger pointing is enabled.
        /// </summary>
        protected VRInput.Controller PriorityController
        {
            get
            {
                if (enableFingerPointing && _activeFingerController != VRInput.Controller.None)
                    return _activeFingerController;
                return _activeRayController;
            }
        }
        public bool RightHanded => _activeRayController == VRInput.Controller.RTouch;

        public bool RightHandInteraction => PriorityController == VRInput.Controller.RTouch;

        public bool IsFingerInteraction => _activeFingerController != VRInput.Controller.None;

        private int _leftFingerHit = 0;
        private int _rightFingerHit = 0;

        /// <summary>
        /// Compares finger clicks counted per hand; ties, including zero each, count as
        /// right-handed.
        /// </summary>
        public bool IsUserProbablyRightHanded => _rightFingerHit >= _leftFingerHit;

        public void RefreshHandsVisibility()
        {
            var renderers = LeftHand.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                r.gameObject.layer = forceHeadPointing ? handInvisibleLayer : handVisibleLayer;
            }

            renderers = RightHand.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                var go = r.gameObject;
                go.layer = forceHeadPointing ? handInvisibleLayer : handVisibleLayer;
            }
        }

        private Transform _leftHandPosition;
        private Transform _rightHandPosition;
        public Transform LeftHandPosition => _leftHandPosition;
        public Transform RightHandPosition => _rightHandPosition;

        private VRHand _leftVRHand;
        private VRHand _rightVRHand;

        public bool PointingAtUI => m_InputModule.enabled && m_InputModule.Hit;

        protected override void Awake()
        {
            base.Awake();

            m_InputModule = FindObjectOfType<VRInputModule>();
            // Outside VR a StandaloneInputModule is added and this component disables itself, so
            // Update never runs.
            if (VRInput.isVR == false)
            {
                m_InputModule.enabled = false;
                m_InputModule.gameObject.AddComponent<StandaloneInputModule>();
                enabled = false;
            }

            if (leftHandAnchor == null || rightHandAnchor == null)
            {
                Debug.LogError("Please assign hands and restart");
            }
        }

        void Start()
        {
            if (view == null)
                view = Camera.main;

            _leftPointer = leftHandAnchor.GetComponentInChildren<VRPointer>();
            _rightPointer = rightHandAnchor.GetComponentInChildren<VRPointer>();
            _leftVRHand = leftHandAnchor.GetComponent<VRHand>();
            _rightVRHand = rightHandAnchor.GetComponent<VRHand>();

            // The hand position is the transform of the first Rigidbody found under each anchor.
            _leftHandPosition = leftHandAnchor.GetComponentInChildren<Rigidbody>().transform;
            _rightHandPosition = rightHandAnchor.GetComponentInChildren<Rigidbody>().transform;

            if (_leftPointer == null || _rightPointer == null || _leftVRHand == null || _rightVRHand == null)
            {
                JLogError("Error setting up hands");
                return;
            }

            _leftHandAnimation = leftHandAnchor.GetComponentInChildren<HandAnimationController>();
            _rightHandAnimation = rightHandAnchor.GetComponentInChildren<HandAnimationController>();

            // Update is re-run immediately so the finger controller switches on the same frame as
            // the canvas change, not on the next one.
            _leftPointer.OnHitCanvasChanged += (x) =>
            {
                _leftPointerOnFingerCanvas = x;
                Update();
            };
            // Finger presses are forwarded only from the hand currently chosen for finger
            // interaction; the other hand's touches are ignored.
            _leftPointer.OnPress += () =>
            {
                if (_activeFingerController == VRInput.Controller.LTouch)
                    m_InputModule.forcePress = true;
            };
            _leftPointer.OnRelease += () =>
            {
                if (_activeFingerController == VRInput.Controller.LTouch)
                {
                    // Each finger release also counts toward IsUserProbablyRightHanded.
                    _leftFingerHit++;
                    m_InputModule.forceRelease = true;
                }
            };

            _rightPointer.OnHitCanvasChanged += (x) =>
            {
                _rightPointerOnFingerCanvas = x;
                Update();
            };
            _rightPointer.OnPress += () =>
            {
                if (_activeFingerController == VRInput.Controller.RTouch)
                    m_InputModule.forcePress = true;
            };
            _rightPointer.OnRelease += () =>
            {
                if (_activeFingerController == VRInput.Controller.RTouch)
                {
                    _rightFingerHit++;
                    m_InputModule.forceRelease = true;
                }
            };

            // The right hand is the initial ray hand; this also performs the first
            // SetActiveController.
            ActiveController = VRInput.Controller.RTouch;
        }

        void Update()
        {
            // Head-pointing mode returns early, so finger selection, trigger hand switching and
            // validationTrigger are skipped.
            if (forceHeadPointing || (_leftVRHand.IsActive == false && _rightVRHand.IsActive == false))
            {
                // Created on entering head mode and disposed on leaving, so any held button is
                // released when the mode ends.
                if (_anyButton == null)
                    _anyButton = new AnyButtonPress(m_InputModule, joypadValidationButtons);

                // If the view camera is unusable, the last enabled, active camera rendering to
                // both eyes is taken.
                if (view == null || view.gameObject.activeInHierarchy == false || view.enabled == false)
                {
                    // sniff
                    var others = FindObjectsOfType<Camera>();
                    foreach (var o in others)
                    {
                        if (o.enabled && o.gameObject.activeInHierarchy && o.stereoTargetEye == StereoTargetEyeMask.Both)
                            view = o;
                    }
                }

                if (view != null)
                {
                    if (_viewRay == null)
                    {
                        _viewRay = new GameObject().transform;
                        _viewRay.name = "_ViewRay";
                    }

                    _viewRay.SetParent(view.transform);
                    _viewRay.localPosition = Vector3.zero;
                    // Pitches the ray viewAngle degrees (20 by default) below the camera's forward
                    // direction.
                    _viewRay.localRotation = Quaternion.Euler(viewAngle, 0f, 0f);
                    m_InputModule.rayTransform = _viewRay;
                    // With no click button, clicks come only from the joypad validation buttons
                    // through the AnyButtonPress force flags.
                    m_InputModule.joyPadClickButton = VRInput.Button.None;
                    if (_anyButton != null)
                        _anyButton.Update();
                }

                return;
            }
            else
            {
                if (_anyButton != null)
                {
                    _anyButton.Dispose();
                    _anyButton = null;
                    // Restores the hand ray and click button that head mode overwrote.
                    SetActiveController();
                }


                if (enableFingerPointing)
                {
                    // Both fingers touch, so one is chosen. A hand is ruled out if its finger
                    // distance exceeds 1 or its camera angle value is under 0.7, with the right
                    // hand checked first. Otherwise the lower distance*(1-angle) wins. For
                    // example, right 0.2*(1-0.9)=0.02 beats left 0.1*(1-0.75)=0.025.
                    if (_leftPointerOnFingerCanvas && _rightPointerOnFingerCanvas)
                    {
                        _deactivateFingersDelay = 1;
                        if (_rightPointer.currentFingerDistance > 1f || _rightPointer.currentAngleFromCamera < 0.7f)
                            _activeFingerController = VRInput.Controller.LTouch;
                        else if (_leftPointer.currentFingerDistance > 1f ||
                            _leftPointer.currentAngleFromCamera < 0.7f)
                            _activeFingerController = VRInput.Controller.RTouch;
                        else
                            _activeFingerController =
                                _rightPointer.currentFingerDistance *
                                    (1f - _rightPointer.currentAngleFromCamera) <
                                _leftPointer.currentFingerDistance * (1f - _leftPointer.currentAngleFromCamera)
                                    ? VRInput.Controller.RTouch
                                    : VRInput.Controller.LTouch;
                    }
                    else if (_leftPointerOnFingerCanvas == false && _rightPointerOnFingerCanvas == false)
                    {
                        if (_activeFingerController != VRInput.Controller.None)
                            _deactivateFingersDelay--;
                        if (_deactivateFingersDelay < 0)
                            _activeFingerController = VRInput.Controller.None;
                    }
                    else
                    {
                        _deactivateFingersDelay = 1;
                        // Exactly one finger touches, so that hand wins.
                        _activeFingerController = _leftPointerOnFingerCanvas
                            ? VRInput.Controller.LTouch
                            : VRInput.Controller.RTouch;
                    }

                    SetActiveController();
                }

                // A release, not a press, of a hand's UI trigger makes that hand the ray hand.
                if (VRInput.GetUp(leftUITriggerButton))
                {
                    ActiveController = VRInput.Controller.LTouch;
                }

                if (VRInput.GetUp(rightUITriggerButton))
                {
                    ActiveController = VRInput.Controller.RTouch;
                }
            }

            if (validationTrigger != null)
                validationTrigger.Update();
        }

        /// <summary>
        /// Distant pointing sets the ray and trigger first, and an active finger then overrides
        /// both with no click button, since finger presses use force flags. If both modes are
        /// disabled, the pointer stays null.
        /// </summary>
        private void SetActiveController()
        {
            Transform pointer = null;

            if (enableDistantPointing)
            {
                if (_activeRayController == VRInput.Controller.LTouch)
                {
                    pointer = LeftPointer.ActualPointer;
                    m_InputModule.joyPadClickButton = leftUITriggerButton;
                }
                else
                {
                    pointer = RightPointer.ActualPointer;
                    m_InputModule.joyPadClickButton = rightUITriggerButton;
                }
            }

            if (enableFingerPointing)
            {
                if (_activeFingerController != VRInput.Controller.None)
                {
                    m_InputModule.joyPadClickButton = VRInput.Button.None;
                    pointer = _activeFingerController == VRInput.Controller.LTouch
                        ? LeftPointer.ActualPointer
                        : RightPointer.ActualPointer;
                }
                else
                {
                    // No finger is touching, so the click button follows the current ray hand.
                    m_InputModule.joyPadClickButton = RightHanded ? rightUITriggerButton : leftUITriggerButton;
                }
            }

            m_InputModule.rayTransform = pointer;


            // Keeps the validation trigger reading the same axis as the current click button.
            if (validationTrigger != null && m_InputModule.joyPadClickButton != VRInput.Button.None)
                validationTrigger.axisName = VRInput.GetTrigger(m_InputModule.joyPadClickButton).axisName;
        }

        public Transform RightHand => rightHandAnchor;

        public Transform LeftHand => leftHandAnchor;

        public Transform PrimaryHand => !RightHanded ? LeftHand : RightHand;

        public Transform SecondaryHand => !RightHanded ? RightHand : LeftHand;

        /// <summary>
        /// True when t is in front of the main camera and its normalized z exceeds 0.8, which is
        /// within about 37 degrees of forward.
        /// </summary>
        private bool IsInViewCenter(Transform t)
        {
            var pos = VRMainCamera.Main.transform.InverseTransformPoint(t.position);
            if (pos.z > 0)
            {
                pos = pos.normalized;
                return pos.z > 0.8f;
            }

            return false;
        }

        /// <summary>
        /// Toggles every renderer under both hands without changing _showHands.
        /// </summary>
        public void HideHandGeometryTemporary(bool state)
        {
            var renderers = LeftHand.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                r.enabled = !state;
            }

            renderers = RightHand.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                r.enabled = !state;
            }
        }

        public VRTrigger validationTrigger;

        private AnyButtonPress _anyButton = null;
        private bool _showHands = true;

        /// <summary>
        /// Acts only on change. It toggles all renderers under both hands and the first
        /// HandStateController found under each.
        /// </summary>
        public bool ShowHands
        {
            get => _showHands;
            set
            {
                if (_showHands != value)
                {
                    _showHands = value;
                    foreach (var r in LeftHand.GetComponentsInChildren<Renderer>(true))
                    {
                        r.enabled = _showHands;
                    }

                    foreach (var r in RightHand.GetComponentsInChildren<Renderer>(true))
                    {
                        r.enabled = _showHands;
                    }

                    var c = LeftHand.GetComponentInChildren<HandStateController>(true);
                    if (c)
                        c.enabled = _showHands;

                    c = RightHand.GetComponentInChildren<HandStateController>(true);
                    if (c)
                        c.enabled = _showHands;
                }
            }
        }
    }
}
