/*
 * Rotates and scales a garage display object (the pivot) from VR grip input, and spins it on its
 * own when nobody is holding it. FixedUpdate is the state machine: both grips start a two-hand
 * rotate-and-scale that parents the pivot under a temporary root between the hands; one grip
 * starts a one-hand turn about the vertical axis. Releasing a single grip leaves inertia that
 * decays before auto-rotation ramps back up. LateUpdate draws a line gizmo for whichever mode is
 * active. The pivot's starting parent and local pose are captured first so they can be restored on
 * disable or tweened back to.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using System;
using Meltetor.VR;

namespace Livery
{
    public class DecalGarageRotate : MonoBehaviour
    {
        public float autoRotateSpeed = 30f;
        public float autoRotateRampUpTime = 1f;

        /// <summary>
        /// Current auto-rotate speed in degrees per second. It ramps up from 0 and is reset to 0
        /// whenever the user is rotating or the first child is inactive.
        /// </summary>
        private float _autoRotateCurrentSpeed;

        public Transform pivot;
        /// <summary>
        /// Hand angle in degrees, from ComputeAngle, at the moment a one-hand grip started. The
        /// rotation applied is relative to this angle.
        /// </summary>
        public float initialAngle;
        public float currentAngle;

        public bool autoRotate = true;

        public float speedAccumulationDampening = 0.5f;
        public float releaseDampening = 0.8f;
        public float multiplier = 2f;
        public float returnToDefaultDuration = 0.5f;
        

        /// <summary>
        /// Built on first access with four zero vertices and line starts at 0 and 2. It sits on the
        /// UI layer and starts inactive. OnDisable destroys it and nulls the field, so it is
        /// rebuilt on next use.
        /// </summary>
        protected GameObject Gizmo
        {
            get
            {
                if(this._gizmo == null)
                {
                    while (this._gizmoVertices.Count < 4)
                    {
                        this._gizmoVertices.Add(Vector3.zero);
                    }

                    if (this._gizmoLineStarts.Count == 0)
                    {
                        this._gizmoLineStarts.Add(0);
                        this._gizmoLineStarts.Add(2);
                    }

                    this._gizmo = LineTools.Render(this._gizmo, this._gizmoVertices, this._gizmoLineStarts, this.gizmoColor, false);
                    this._gizmo.layer = LayerMask.NameToLayer("UI");
                    this._gizmo.SetActive(false);
                }
                return this._gizmo;
            }
        }

        /// <summary>
        /// The centre is the two-hand root, which sits midway between the hands, while that gesture
        /// is active. Otherwise it is the pivot.
        /// </summary>
        protected Vector3 RotationCenter
        {
            get
            {
                if (this._vrRotateRoot)
                {
                    return this._vrRotateRoot.position;
                }
                return this.pivot.position;
            }
        }

        public bool enableScale = false;
        [Range(0f, 300f)]
        public float angleSpeed;

        private Quaternion _initialRotation;
        private VRTrigger _leftGrip;
        private VRTrigger _rightGrip;
        private HandAnimationController _leftHand;
        private HandAnimationController _rightHand;

        private VRTrigger _gripActive;
        private Transform _gripController;
        private bool _gripRotateScaleInProgress;
        private bool _gripRotateInProgress;
        /// <summary>
        /// Hand separation when the two-hand gesture started. Scale ratios are computed relative to
        /// it.
        /// </summary>
        private float _initialDistance = 1f;
        private Transform _vrRotateRoot;

        // Gizmo
        public Vector2 scaleLimits = new Vector2(0.05f, 3f);
        public Color gizmoColor = new Color(1, 1, 1, 0.1f);
        private List<Vector3> _gizmoVertices = new List<Vector3>(4);
        private List<int> _gizmoLineStarts = new List<int>(2);
        private GameObject _gizmo;

        public event Action<bool> OnManipulating;

        /// <summary>
        /// Blocks a one-hand turn from starting until both grips have been released. Without it,
        /// letting go of one hand after a two-hand gesture would immediately start a single-grip
        /// rotate.
        /// </summary>
        private bool _enableStartRotate = true;

        private Transform _defaultParent;
        private Vector3 _defaultPosition;
        private Vector3 _defaultScale;
        private Quaternion _defaultRotation;

        void Start()
        {
            // The defaults must be captured before any gesture reparents or moves the pivot, since
            // OnDisable and ReturnToDefault restore them.
            this.SetDefault();

            if(VRInput.isVR)
            {
                this._leftGrip = VRInput.GetTrigger(VRInput.Button.LeftDetail);
                this._rightGrip = VRInput.GetTrigger(VRInput.Button.RightDetail);

                this._leftHand = VRHandedInputSelector.Instance.LeftHandAnimation;
                this._rightHand = VRHandedInputSelector.Instance.RightHandAnimation;
            }
        }

        private void OnEnable()
        {
            this._enableStartRotate = true;
        }

        void OnDisable()
        {
            // Puts the pivot back under its original parent with its recorded local pose. This
            // undoes any gesture left mid-way or any rotation that was applied.
            this.pivot.SetParent(this._defaultParent);
            this.pivot.localPosition = this._defaultPosition;
            this.pivot.localRotation = this._defaultRotation;
            this.pivot.localScale = this._defaultScale;


            if (this._gizmo != null)
            {
                // The gizmo's mesh is destroyed explicitly along with its object, then the field
                // is nulled so the Gizmo property builds a fresh one.
                Destroy(this._gizmo.GetComponent<MeshFilter>().sharedMesh);
                Destroy(this._gizmo);
                this._gizmo = null;
            }
        }

        public void SetDefault()
        {
            this._defaultPosition = this.pivot.localPosition;
            this._defaultRotation = this.pivot.localRotation;
            this._defaultScale = this.pivot.localScale;
            this._defaultParent = this.pivot.parent;
        }

        private bool _returningToDefault = false;
        [SerializeField] private float _initialScale;

        public void ReturnToDefault()
        {
            // Skipped when the recorded default scale is zero, for example when SetDefault has not
            // run yet.
            if (this._defaultScale.magnitude > 0)
            {
                // Set before tweening so FixedUpdate leaves the pivot alone. It is cleared only
                // when the scale tween completes, and all three tweens share the same duration.
                this._returningToDefault = true;
                this.pivot.SetParent(this._defaultParent);
                this.pivot.DOLocalMove(this._defaultPosition, this.returnToDefaultDuration);
                this.pivot.DOLocalRotateQuaternion(this._defaultRotation, this.returnToDefaultDuration);
                this.pivot.DOScale(this._defaultScale, this.returnToDefaultDuration).OnComplete(() => this._returningToDefault = false);
            }
        }

        void FixedUpdate()
        {
            if (this._returningToDefault)
            {
                return;
            }

            // Stays true outside VR, so the object only auto-rotates there. In VR it is cleared
            // while a grip is active or while release inertia is still turning the pivot.
            bool smoothOut = true;

            if (VRInput.isVR)
            {
                if(enableScale)
                {
                    // A two-hand gesture needs both grips down on hands that are not interacting,
                    // and no root may exist yet. Releasing either grip ends it.
                    if (this._vrRotateRoot == null && this.TriggerDownAndNotInteracting(this._leftGrip, this._leftHand) && this.TriggerDownAndNotInteracting(this._rightGrip, this._rightHand))
                    {
                        this.StartGripRotateScale();
                    }

                    if (this._vrRotateRoot != null && (!this._leftGrip.IsDown() || !this._rightGrip.IsDown()))  
                    {
                        this.StopGripRotateScale();
                    }
                }
                
                if (this._gripRotateScaleInProgress)
                {
                    smoothOut = false;
                    this.UpdateGripRotateScale();
                }
                else
                {
                    if (this._gripActive == null)
                    {
                        // Re-arms one-hand rotation once both grips are up. If both are pressed,
                        // the right grip wins.
                        this._enableStartRotate = this._enableStartRotate || (!this._leftGrip.IsDown() && !this._rightGrip.IsDown());

                        if (this._enableStartRotate && this.TriggerDownAndNotInteracting(this._rightGrip, this._rightHand))
                        {
                            this._gripActive = this._rightGrip;
                            this.StartGripRotate();
                        }
                        else if (this._enableStartRotate && this.TriggerDownAndNotInteracting(this._leftGrip, this._leftHand))
                        {
                            this._gripActive = this._leftGrip;
                            this.StartGripRotate();
                        }
                    }

                    if (this._gripActive != null && !this._gripActive.IsDown())
                    {
                        this._gripRotateInProgress = false;
                        this._gripActive = null;
                        if(this.OnManipulating != null)
                        {
                            this.OnManipulating.Invoke(false);
                        }
                    }

                    if (this._gripActive != null)
                    {
                        smoothOut = false;
                        this.UpdateGripRotate();
                    }
                    else
                    {
                        // SmoothOut returns true while inertia is still turning the pivot.
                        // Auto-rotation therefore waits until the inertia has decayed.
                        smoothOut = !this.SmoothOut();
                    }
                }
            }

            if(smoothOut && !enableScale)
            {
                // The speed grows by autoRotateSpeed / autoRotateRampUpTime per second and is
                // clamped to autoRotateSpeed. With 30 and 1 s at a 0.02 s step, it gains 0.6 per
                // step and reaches full speed after 50 steps.
                if (transform.GetChild(0).gameObject.activeInHierarchy)
                {
                    _autoRotateCurrentSpeed = Mathf.Clamp(_autoRotateCurrentSpeed + autoRotateSpeed / autoRotateRampUpTime * Time.fixedDeltaTime, 0, autoRotateSpeed);
                    pivot.Rotate(0, _autoRotateCurrentSpeed * Time.fixedDeltaTime, 0);
                }
                else
                {
                    _autoRotateCurrentSpeed = 0;
                }
            }


        }

        private bool TriggerDownAndNotInteracting(VRTrigger trigger, HandAnimationController hand)
        {
            // A pressed grip counts unless its hand is busy interacting with something, though an
            // AutoGrab hand still counts.
            return trigger.IsDown() && (!hand.IsInteracting || hand.AutoGrab);
        }

        void LateUpdate()
        {
            if (this._gripRotateScaleInProgress)
            {
                // Two-hand mode draws a line between the hands plus a vertical line two units long
                // through the centre.
                this.Gizmo.SetActive(true);
                this._gizmoVertices[0] = this._rightHand.transform.position;
                this._gizmoVertices[1] = this._leftHand.transform.position;
                this._gizmoVertices[2] = this.RotationCenter + Vector3.up;
                this._gizmoVertices[3] = this.RotationCenter - Vector3.up;

                LineTools.Render(this.Gizmo, this._gizmoVertices, this._gizmoLineStarts, this.gizmoColor, false);
            }
            else if (this._gripRotateInProgress)
            {
                GameObject g = this.Gizmo;
                // One-hand mode draws a line from the gripping controller to the centre plus the
                // same vertical line.
                this._gizmoVertices[0] = this._gripController.position;
                this._gizmoVertices[1] = this.RotationCenter;
                this._gizmoVertices[2] = this.RotationCenter + Vector3.up;
                this._gizmoVertices[3] = this.RotationCenter - Vector3.up;

                LineTools.Render(g, this._gizmoVertices, this._gizmoLineStarts, this.gizmoColor, false);
                this.Gizmo.SetActive(true);
            }
            else
            {
                this.Gizmo.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the signed horizontal angle of the active hand around the pivot, in degrees
        /// within -180 to 180. The offset is flattened to the XZ plane and normalised, and acos of
        /// its x gives 0 to 180; the result is negated when z is negative. For example, a hand
        /// straight along +z gives 90, and along -z gives -90. It also records the gripping
        /// controller for the gizmo.
        /// </summary>
        private float ComputeAngle()
        {
            this._gripController = this._gripActive == this._leftGrip ? VRHandedInputSelector.Instance.LeftHand.transform : VRHandedInputSelector.Instance.RightHand.transform;

            Vector3 delta = this._gripActive == this._leftGrip ? VRHandedInputSelector.Instance.LeftHand.transform.position : VRHandedInputSelector.Instance.RightHand.transform.position;
            delta -= this.pivot.position;
            delta.y = 0;
            delta = delta.normalized;

            float angle = Mathf.Acos(delta.x) * Mathf.Rad2Deg;
            if (delta.z < 0f)
            {
                angle *= -1;
            }

            return angle;
        }

        private void StartGripRotate()
        {
            this._gripRotateInProgress = true;
            if (this.OnManipulating != null)
            {
                this.OnManipulating.Invoke(true);
            }

            this.angleSpeed = 0;
            this.initialAngle = this.ComputeAngle();
            this._initialRotation = this.pivot.rotation;
        }

        private void UpdateGripRotate()
        {
            this._autoRotateCurrentSpeed = 0;
            float oldAngle = this.currentAngle;
            this.currentAngle = this.ComputeAngle();
            this.angleSpeed = Mathf.Lerp(this.angleSpeed, this.currentAngle - oldAngle, this.speedAccumulationDampening);
            // The rotation is rebuilt from the grip-start rotation every step instead of being
            // added incrementally, so errors do not accumulate. Dragging the hand 10 degrees with
            // multiplier 2 turns the pivot 20 degrees about its local Y axis, in the opposite
            // sense to the angle change.
            this.pivot.rotation = this._initialRotation;
            this.pivot.Rotate(0, this.multiplier * (this.initialAngle - this.currentAngle), 0);
        }

        private bool SmoothOut()
        {
            if (Mathf.Abs(this.angleSpeed) > 0.01f)
            {
                // Inertia decays geometrically. With 0.8, a speed of 10 becomes 8, then 6.4, and
                // so on until it is no more than 0.01. The negative sign matches the direction
                // UpdateGripRotate turns.
                this.angleSpeed *= this.releaseDampening;
                this.pivot.Rotate(0, -this.multiplier * this.angleSpeed, 0);
                return true;
            }

            return false;
        }

        private void StartGripRotateScale()
        {
            this._enableStartRotate = false;
            if (this.OnManipulating != null)
            {
                this.OnManipulating.Invoke(true);
            }

            this._gripActive = null;

            this.angleSpeed = 0;
            this._gripRotateScaleInProgress = true;
            this._gripRotateInProgress = false;

            // The scale is read from the x axis only, which assumes uniform scale.
            this._initialScale = this.pivot.localScale.x;

            this._vrRotateRoot = new GameObject("RotateScaleRoot").transform;
            this._initialDistance = (VRHandedInputSelector.Instance.LeftHand.position - VRHandedInputSelector.Instance.RightHand.position).magnitude;

            // The root is placed and oriented before the pivot is parented to it. SetParent keeps
            // world pose by default, so the pivot does not jump, and later root motion carries it
            // along.
            this.UpdateGripRotateScale();

            this.pivot.SetParent(this._vrRotateRoot);
        }

        private void UpdateGripRotateScale()
        {
            this._autoRotateCurrentSpeed = 0;

            if (this._vrRotateRoot != null)
            {
                Transform left = VRHandedInputSelector.Instance.LeftHand;
                Transform right = VRHandedInputSelector.Instance.RightHand;

                this._vrRotateRoot.position = (left.position + right.position) / 2;
                // The direction to the right hand is flattened, so LookAt turns the root only
                // about the vertical axis. Turning the hand pair therefore spins the object
                // without tilting it.
                Vector3 newUp = right.position - this._vrRotateRoot.position;
                newUp.y = 0;
                this._vrRotateRoot.LookAt(this._vrRotateRoot.position + newUp);

                // The scale follows hand separation, clamped to scaleLimits. Hands that start 0.4
                // apart and move to 0.6 apart give 1.5, and any ratio is kept within 0.05 to 3 by
                // default.
                float ratio = Mathf.Clamp((left.position - right.position).magnitude / this._initialDistance, this.scaleLimits.x, this.scaleLimits.y);
                this._vrRotateRoot.localScale = ratio * Vector3.one;
            }
        }

        private void StopGripRotateScale()
        {
            this._gripRotateScaleInProgress = false;

            if (this.OnManipulating != null)
            {
                this.OnManipulating.Invoke(false);
            }

            // Reparenting keeps the world pose, so the rotation and scale from the gesture persist
            // on the pivot after the root is destroyed.
            this.pivot.SetParent(this._defaultParent);
            Destroy(this._vrRotateRoot.gameObject);
            this._vrRotateRoot = null;
        }

        private bool IsMoved(string stick)
        {
            // Reads a Unity input axis and reports it as moved once its absolute value reaches
            // 0.1.
            return Mathf.Abs(Input.GetAxis(stick)) >= 0.1f;
        }

        public string xboxLeftStickHorizontal;
    }
}
