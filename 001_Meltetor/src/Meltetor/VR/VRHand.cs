/*
 * Drives this transform from the tracked pose of one XR node each LateUpdate. It also learns the
 * device name, reports whether the node is present or tracked, and maps points between left and
 * right hands. Optional micro smoothing blends from the last shown pose toward the new one. Small
 * moves are damped heavily and large moves are followed almost fully, which suppresses jitter
 * without adding lag to real motion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    public class VRHand : MonoBehaviour
    {
        public XRNode node;
        [SerializeField] private string _name;

        /// <summary>
        /// Buffer shared by every node query; GetNodeStates refills it each call.
        /// </summary>
        List<XRNodeState> st = new List<XRNodeState>();

        public bool useMicroSmoothing = true;
        public Vector2 microSmoothingDampening = new Vector2(0.1f, 1.0f);
        public Vector2 microSmoothingDistance = new Vector2(0.01f, 0.02f);
        public Vector2 microSmoothingAngle = new Vector2(1f, 5.0f);


        private Vector3 _previousLocalPosition;
        private Quaternion _previousLocalRotation;

        public float damp;
        public float angleDamp;


        public HandType Hand => node == XRNode.LeftHand ? HandType.left : HandType.right;

        /// <summary>
        /// Points toward the other hand: local +x for the left hand, -x for the right.
        /// </summary>
        public Vector3 InsideDirection => transform.TransformDirection(new Vector3(Hand == HandType.left ? 1 : -1, 0, 0));

        public Vector3 TransformRightHandPosition(Vector3 pos)
        {
            // Mirrors x for the left hand, so a point given in right-hand local space lands
            // symmetrically on either hand.
            return transform.TransformPoint(Vector3.Scale(pos, new Vector3(Hand == HandType.left ? -1 : 1, 1, 1)));
        }

        private void Start()
        {
            if (!VRInput.isVR)
                gameObject.SetActive(false);
        }

        public string DeviceName => _name;

        /// <summary>
        /// True as soon as any reported node state has this node type.
        /// </summary>
        public bool IsActive
        {
            get
            {
                InputTracking.GetNodeStates(st);
                foreach (XRNodeState nodeState in st)
                    if (nodeState.nodeType == node)
                        return true;
                return false;
            }
        }

        public bool IsTracked
        {
            get
            {
                bool ret = false;
                InputTracking.GetNodeStates(st);
                // Keeps the tracked flag of the last matching entry; stays false if the node is
                // absent.
                foreach (XRNodeState nodeState in st)
                    if (nodeState.nodeType == node)
                        ret = nodeState.tracked;
                return ret;
            }
        }

        void LateUpdate()
        {
            // Check name
            if (string.IsNullOrEmpty(_name) && IsActive)
            {
                InputTracking.GetNodeStates(st);
                foreach (XRNodeState nodeState in st)
                    if (nodeState.nodeType == node)
                        _name = InputTracking.GetNodeName(nodeState.uniqueID);
            }

            var newLocalPosition = InputTracking.GetLocalPosition(node);
            var newLocalRotation = InputTracking.GetLocalRotation(node);
            if (!useMicroSmoothing)
            {
                transform.localPosition = newLocalPosition;
                transform.localRotation = newLocalRotation;
                _previousLocalRotation = newLocalRotation;
                _previousLocalPosition = newLocalPosition;

                return;
            }

            var distanceMoved = (newLocalPosition - _previousLocalPosition).magnitude;
            var angleMoved = Quaternion.Angle(newLocalRotation, _previousLocalRotation);

            // Move size picks the blend factor. With the defaults, 0.015 m gives (0.015-0.01)/0.01
            // = 0.5 and damp 0.55. Moves under 0.01 m give 0.1, and moves over 0.02 m give 1, an
            // exact follow.
            damp = Mathf.Lerp(
                microSmoothingDampening.x,
                microSmoothingDampening.y,
                Mathf.Clamp01((distanceMoved - microSmoothingDistance.x) /
                              (microSmoothingDistance.y - microSmoothingDistance.x))
            );
            transform.localPosition = Vector3.Lerp(_previousLocalPosition, newLocalPosition, damp);

            // Same mapping for rotation: 3 degrees gives (3-1)/4 = 0.5 and angleDamp 0.55.
            angleDamp = Mathf.Lerp(
                microSmoothingDampening.x,
                microSmoothingDampening.y,
                Mathf.Clamp01((angleMoved - microSmoothingAngle.x) / (microSmoothingAngle.y - microSmoothingAngle.x))
            );
            transform.localRotation = Quaternion.Slerp(_previousLocalRotation, newLocalRotation, angleDamp);

            // The smoothed pose is stored, not the raw one, so the next frame measures movement
            // from what was actually shown.
            _previousLocalRotation = transform.localRotation;
            _previousLocalPosition = transform.localPosition;
        }
    }
}
