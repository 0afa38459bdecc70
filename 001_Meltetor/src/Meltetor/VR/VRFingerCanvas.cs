using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    /// <summary>
    /// Marks a canvas as touchable with a fingertip: VRPointers of the listed hands detect it when
    /// the finger comes close, and its CanvasGroup fades between the two alphaWhenPointing values
    /// when a finger arrives or leaves.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class VRFingerCanvas : MonoBehaviour
    {
        /// <summary>
        /// The hands whose fingers may touch this canvas; a pointer without a VRHand above it is
        /// always accepted.
        /// </summary>
        public List<XRNode> hands = new List<XRNode>() { XRNode.LeftHand, XRNode.RightHand };

        /// <summary>
        /// Alpha of the canvas with no finger on it (x) and with a finger on it (y).
        /// </summary>
        public Vector2 alphaWhenPointing = Vector2.one;

        /// <summary>
        /// Seconds a full fade from 0 to 1 takes.
        /// </summary>
        [SerializeField] float _fadeTime = 0.2f;

        static readonly List<VRFingerCanvas> _active = new List<VRFingerCanvas>();

        Canvas _canvas;
        CanvasGroup _group;
        readonly List<VRPointer> _pointers = new List<VRPointer>();
        float _target;
        bool _fading = false;

        /// <summary>
        /// Enabled finger canvases, in the order they were enabled.
        /// </summary>
        internal static List<VRFingerCanvas> Active
        {
            get
            {
                _active.RemoveAll(c => c == null);
                return _active;
            }
        }

        internal Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                }
                return _canvas;
            }
        }

        internal RectTransform Rect => transform as RectTransform;

        /// <summary>
        /// True while the canvas is shown: the component, its object and its Canvas are all on.
        /// </summary>
        internal bool IsTouchable => isActiveAndEnabled && Canvas != null && Canvas.enabled;

        internal bool IsPointed => _pointers.Count > 0;

        /// <summary>
        /// An empty list accepts no hand; a null list or an unknown hand accepts any.
        /// </summary>
        internal bool Accepts(XRNode? hand)
        {
            if (hands == null || hand == null)
            {
                return true;
            }
            return hands.Contains(hand.Value);
        }

        internal void AddPointer(VRPointer pointer)
        {
            if (!_pointers.Contains(pointer))
            {
                _pointers.Add(pointer);
            }
        }

        internal void RemovePointer(VRPointer pointer)
        {
            _pointers.Remove(pointer);
        }

        float TargetAlpha => IsPointed ? alphaWhenPointing.y : alphaWhenPointing.x;

        void OnEnable()
        {
            if (!_active.Contains(this))
            {
                _active.Add(this);
            }
            // The current alpha is left alone until the target changes, so a canvas that is faded
            // by other code is not forced back when it is enabled.
            _target = TargetAlpha;
        }

        void OnDisable()
        {
            _active.Remove(this);
        }

        void Update()
        {
            _pointers.RemoveAll(p => p == null);
            float target = TargetAlpha;
            if (target != _target)
            {
                _target = target;
                _fading = true;
            }
            if (!_fading)
            {
                return;
            }
            if (_group == null)
            {
                _group = GetComponent<CanvasGroup>();
                if (_group == null)
                {
                    _group = gameObject.AddComponent<CanvasGroup>();
                }
            }
            float step = _fadeTime > 0 ? Time.unscaledDeltaTime / _fadeTime : 1f;
            _group.alpha = Mathf.MoveTowards(_group.alpha, _target, step);
            if (Mathf.Approximately(_group.alpha, Mathf.Clamp01(_target)))
            {
                _fading = false;
            }
        }
    }
}
