using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    /// <summary>
    /// A hand's pointer, placed on the index fingertip and looking along the finger. Each frame it
    /// looks for the nearest VRFingerCanvas the finger points into, raises OnHitCanvasChanged when
    /// that canvas changes, and OnPress/OnRelease when the fingertip reaches the canvas plane and
    /// backs off again. ActualPointer is the ray the UI input module should use: the finger's own
    /// ray, or, while touching a canvas, a ray straight into the canvas under the fingertip.
    /// </summary>
    public class VRPointer : MonoBehaviour
    {
        /// <summary>
        /// Turned off while the hand holds something, so the finger does not touch canvases.
        /// </summary>
        public bool enableFingerPointing = true;

        /// <summary>
        /// World distance in front of a canvas within which the finger counts as on it.
        /// </summary>
        [SerializeField] float _hoverDistance = 0.1f;
        /// <summary>
        /// How far the fingertip may sink behind the canvas plane and still be on it.
        /// </summary>
        [SerializeField] float _pushThroughDistance = 0.05f;
        /// <summary>
        /// A press is released once the fingertip is back this far in front of the plane.
        /// </summary>
        [SerializeField] float _releaseDistance = 0.005f;

        /// <summary>
        /// Distance from the fingertip to the canvas plane, positive in front of the canvas;
        /// float.MaxValue while no canvas is touched.
        /// </summary>
        [NonSerialized] public float currentFingerDistance = float.MaxValue;
        /// <summary>
        /// Cosine between the finger direction and the line from the view to the fingertip: 1
        /// when the finger points straight away from the eye.
        /// </summary>
        [NonSerialized] public float currentAngleFromCamera = 0f;

        public event Action<bool> OnHitCanvasChanged;
        public event Action OnPress;
        public event Action OnRelease;

        static readonly List<VRPointer> _pointers = new List<VRPointer>();

        /// <summary>
        /// The finger distance of the pointer closest to a canvas, among those touching one;
        /// float.MaxValue when no finger touches a canvas.
        /// </summary>
        public static float CurrentFingerDistance
        {
            get
            {
                float distance = float.MaxValue;
                foreach (var p in _pointers)
                {
                    if (p != null && p._hitCanvas != null)
                    {
                        distance = Mathf.Min(distance, p.currentFingerDistance);
                    }
                }
                return distance;
            }
        }

        VRFingerCanvas _hitCanvas;
        public VRFingerCanvas HitCanvas => _hitCanvas;

        Transform _actualPointer;
        /// <summary>
        /// A child transform whose forward ray the input module casts.
        /// </summary>
        public Transform ActualPointer
        {
            get
            {
                if (_actualPointer == null)
                {
                    _actualPointer = new GameObject("_ActualPointer").transform;
                    _actualPointer.SetParent(transform, false);
                }
                return _actualPointer;
            }
        }

        bool _pressed = false;
        VRHand _hand;
        bool _handSearched = false;

        XRNode? HandNode
        {
            get
            {
                if (!_handSearched)
                {
                    _handSearched = true;
                    _hand = GetComponentInParent<VRHand>();
                }
                if (_hand == null)
                {
                    return null;
                }
                return _hand.node;
            }
        }

        void OnEnable()
        {
            if (!_pointers.Contains(this))
            {
                _pointers.Add(this);
            }
        }

        void OnDisable()
        {
            _pointers.Remove(this);
            SetHitCanvas(null);
            ResetActualPointer();
        }

        void OnDestroy()
        {
            _pointers.Remove(this);
        }

        void Update()
        {
            _pointers.RemoveAll(p => p == null);
            // Computed first, because OnHitCanvasChanged handlers read it.
            currentAngleFromCamera = AngleFromCamera();

            VRFingerCanvas canvas = null;
            float distance = float.MaxValue;
            Vector3 normal = Vector3.forward;
            if (enableFingerPointing)
            {
                canvas = FindCanvas(out distance, out normal);
            }

            currentFingerDistance = canvas != null ? distance : float.MaxValue;
            // A press always ends on the canvas it started on.
            SetHitCanvas(canvas);

            if (_hitCanvas != null)
            {
                // The module's ray starts in front of the canvas and goes straight in, so it hits
                // the point under the fingertip even while the finger sinks behind the plane.
                Vector3 tip = transform.position;
                Vector3 onPlane = tip + normal * currentFingerDistance;
                ActualPointer.position = onPlane - normal * (_hoverDistance + _pushThroughDistance);
                ActualPointer.rotation = Quaternion.LookRotation(normal, _hitCanvas.transform.up);

                if (!_pressed && currentFingerDistance <= 0f)
                {
                    _pressed = true;
                    OnPress?.Invoke();
                }
                else if (_pressed && currentFingerDistance > _releaseDistance)
                {
                    Release();
                }
            }
            else
            {
                ResetActualPointer();
            }
        }

        /// <summary>
        /// The nearest touchable canvas the fingertip points into, with the tip inside its rect
        /// and between _pushThroughDistance behind and _hoverDistance in front of it. The normal
        /// returned points into the canvas (its forward).
        /// </summary>
        VRFingerCanvas FindCanvas(out float distance, out Vector3 normal)
        {
            VRFingerCanvas best = null;
            distance = float.MaxValue;
            normal = Vector3.forward;
            Vector3 tip = transform.position;
            Vector3 direction = transform.forward;
            XRNode? hand = HandNode;
            foreach (var c in VRFingerCanvas.Active)
            {
                if (!c.IsTouchable || !c.Accepts(hand))
                {
                    continue;
                }
                RectTransform rt = c.Rect;
                if (rt == null)
                {
                    continue;
                }
                Vector3 n = rt.forward;
                // The finger has to point into the canvas, not away from it.
                if (Vector3.Dot(direction, n) <= 0f)
                {
                    continue;
                }
                // The front of a canvas faces -forward, so a tip in front has a positive distance.
                float d = Vector3.Dot(rt.position - tip, n);
                if (d > _hoverDistance || d < -_pushThroughDistance)
                {
                    continue;
                }
                Vector3 local = rt.InverseTransformPoint(tip + n * d);
                if (!rt.rect.Contains(new Vector2(local.x, local.y)))
                {
                    continue;
                }
                if (d < distance)
                {
                    best = c;
                    distance = d;
                    normal = n;
                }
            }
            return best;
        }

        float AngleFromCamera()
        {
            Camera view = VRMainCamera.Main;
            if (view == null)
            {
                return 0f;
            }
            Vector3 fromView = transform.position - view.transform.position;
            if (fromView.sqrMagnitude == 0f)
            {
                return 0f;
            }
            return Vector3.Dot(transform.forward, fromView.normalized);
        }

        void SetHitCanvas(VRFingerCanvas canvas)
        {
            if (canvas == _hitCanvas)
            {
                return;
            }
            Release();
            bool wasHit = _hitCanvas != null;
            if (_hitCanvas != null)
            {
                _hitCanvas.RemovePointer(this);
            }
            _hitCanvas = canvas;
            if (_hitCanvas != null)
            {
                _hitCanvas.AddPointer(this);
            }
            else
            {
                currentFingerDistance = float.MaxValue;
            }
            // Raised only when the touching state flips or the canvas changes; moving straight
            // from one canvas to another raises true again.
            if (wasHit || _hitCanvas != null)
            {
                OnHitCanvasChanged?.Invoke(_hitCanvas != null);
            }
        }

        void Release()
        {
            if (_pressed)
            {
                _pressed = false;
                OnRelease?.Invoke();
            }
        }

        void ResetActualPointer()
        {
            if (_actualPointer != null)
            {
                _actualPointer.localPosition = Vector3.zero;
                _actualPointer.localRotation = Quaternion.identity;
            }
        }
    }
}
