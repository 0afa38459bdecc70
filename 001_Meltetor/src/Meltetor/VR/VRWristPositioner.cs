/*
 * Wrist-mounted UI that follows the secondary hand. Update checks how far the hand's right axis
 * points up, mirrored for handedness and direction, and shows or hides scaleRoot with a scale
 * tween. LateUpdate moves the object toward the hand with distance-dependent damping and copies
 * the hand's rotation.
 */
using UnityEngine;
using DG.Tweening;

namespace Meltetor.VR
{
    public class VRWristPositioner : MonoBehaviour
    {
        public VRHandedInputSelector inputSelector;
        public Transform scaleRoot;
        public float direction = 1f;
        public float showLimit = 0.5f;
        public float hideLimit = 0.2f;
        public float scaleTime = 0.2f;
        public Vector2 dampRange = new Vector2(0.05f, 0.2f);
        public Vector2 distRange = new Vector2(0.01f, 0.1f);

        private Transform _canvas;
        private Vector3 _scale;
        private bool _visible;
        [SerializeField] private Vector3 debugX;

        void Awake()
        {
            _scale = scaleRoot.localScale;
            _canvas = GetComponentInChildren<Transform>();

            scaleRoot.gameObject.SetActive(false);
        }

        void Update()
        {
            debugX = (inputSelector.RightHanded ? -1 : 1) * direction * inputSelector.SecondaryHand.right;
            // Shows above showLimit and hides below hideLimit. The gap between 0.5 and 0.2 keeps
            // the UI from flickering when the hand hovers near one threshold.
            if (!_visible && debugX.y > showLimit) Show(true);
            if (_visible && debugX.y < hideLimit) Show(false);
        }

        private void Show(bool state)
        {
            _visible = state;
            // Kills any running tween, so a reversal mid-animation starts from the current scale
            // and a pending hide callback cannot deactivate a freshly shown root.
            scaleRoot.DOKill();
            if (_visible)
            {            
                scaleRoot.gameObject.SetActive(true);
                scaleRoot.localScale = _scale * 0.001f;
                scaleRoot.DOScale(_scale, scaleTime);
            }
            else
            {
                scaleRoot.DOScale(_scale * 0.001f, scaleTime).OnComplete(() => scaleRoot.gameObject.SetActive(false));
            }
        }

        private void LateUpdate()
        {
            var springSpeed = (transform.position - inputSelector.SecondaryHand.position).magnitude;
            // Damping grows with distance. With the defaults, 0.055 away gives t = (0.055 - 0.01)
            // / 0.09 = 0.5 and a lerp factor of 0.125 per frame; below 0.01 the factor is 0.05,
            // and beyond 0.1 it is 0.2.
            transform.position = Vector3.Lerp(transform.position, inputSelector.SecondaryHand.position, Mathf.Lerp(dampRange.x, dampRange.y, Mathf.Clamp01((springSpeed - distRange.x) / (distRange.y - distRange.x))));
            transform.rotation = inputSelector.SecondaryHand.rotation;
            transform.localScale = new Vector3(inputSelector.RightHanded ? -1 : 1, 1, 1);

            if (_canvas) 
                _canvas.localScale = new Vector3(inputSelector.RightHanded ? -1 : 1, 1, 1);
        }
    }
}
