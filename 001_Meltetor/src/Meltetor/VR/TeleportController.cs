/*
 * Drives a TeleportArc from two buttons. Each LateUpdate feeds the arc 1 while either button is
 * held and parents it to the right or left hand animation. When the arc reports a landing point,
 * FreeTeleport moves and turns the VR rig so the view stands upright on that point.
 */
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    public class TeleportController : MonoBehaviour
    {
        public TeleportArc teleport;
        public float viewHeight = 1.65f;
        public bool adaptToTargetOrientation = true;

        public VRInput.Button leftButton;
        public VRInput.Button rightButton;



        bool _rightHanded = false;
        VRTrigger _leftButton, _rightButton;

        HandStateController _rightHand, _leftHand;
        /// <summary>
        /// Reading this also sets _rightHanded. As the first operand it is always evaluated, so the
        /// right hand wins when both buttons are held, and the left hand is used when neither is.
        /// </summary>
        public float Stick => (_rightHanded = _rightButton.IsDown()) || _leftButton.IsDown() ? 1.0f : 0.0f;

        private void Awake()
        {
            // Outside VR the arc is detached and this controller disabled.
            if (!VRInput.isVR)
            {
                teleport.transform.SetParent(null);
                enabled = false;
            }
        }

        private void Start()
        {
            // Replaces the inspector reference, so the arc must be on this object; Awake has
            // already used the inspector value.
            teleport = GetComponent<TeleportArc>();
            teleport.OnTeleport += FreeTeleport;
            _leftButton = VRInput.GetTrigger(leftButton);
            _rightButton = VRInput.GetTrigger(rightButton);
            _leftButton.OnPress += LeftHandPoint;
            _leftButton.OnRelease += LeftHandRelease;
            _rightButton.OnPress += RightHandPoint;
            _rightButton.OnRelease += RightHandRelease;
            _rightHand = JMonoSingleton<VRHandedInputSelector>.Instance.rightHandAnchor.GetComponentInChildren<HandStateController>();
            _leftHand = JMonoSingleton<VRHandedInputSelector>.Instance.leftHandAnchor.GetComponentInChildren<HandStateController>();
        }

        private void LeftHandPoint()
        {
        }

        private void RightHandPoint()
        {
        }

        private void LeftHandRelease()
        {
        }

        private void RightHandRelease()
        {
        }

        private void LateUpdate()
        {
            teleport.input = Mathf.Clamp01(Stick);
            var t = (_rightHanded ? JMonoSingleton<VRHandedInputSelector>.Instance.RightHandAnimation : JMonoSingleton<VRHandedInputSelector>.Instance.LeftHandAnimation).transform;
            teleport.transform.SetParent(t);
            teleport.transform.localPosition = Vector3.zero;
            teleport.transform.localRotation = Quaternion.identity;
        }

        void FreeTeleport(Vector3 destination, Vector3 normal)
        {
            var source = VRMainCamera.Rig;
            var forward = source.forward;
            // Removes the rig-up component, leaving the horizontal view direction.
            forward = forward - Vector3.Dot(forward, source.up) * source.up;
            normal = adaptToTargetOrientation ? normal : source.up;
            // Two cross products project forward onto the plane of the normal: with normal (0,1,0)
            // and forward (0,0,1), dot is (-1,0,0) and forward stays (0,0,1).
            var dot = Vector3.Cross(forward, normal).normalized;
            forward = Vector3.Cross(normal, dot);
            source.position = destination;
            source.LookAt(source.position + forward, normal);
            // With the camera a direct child of an unscaled rig, camera local position (0.2, 1.5,
            // 0.1) shifts the rig by its negative, and the next step adds 1.65 up, leaving the
            // head 1.65 above the destination.
            source.Translate(-VRMainCamera.Main.transform.localPosition, Space.Self);
            source.Translate(viewHeight * Vector3.up, Space.Self);
        }
    }
}
