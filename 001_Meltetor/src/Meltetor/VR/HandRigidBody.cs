using UnityEngine;

namespace Meltetor
{
    /// <summary>
    /// Sits on a hand's tracked-pose transform (the parent of its HandAnimationController) and
    /// keeps the hand's physical body on that pose: the body is moved with MovePosition and
    /// MoveRotation every physics step, keeping the offset it had from this transform when first
    /// seen (at Awake, or at first use if assigned later), so it sweeps through the world like a
    /// kinematic body. Refresh snaps it there at once.
    /// </summary>
    public class HandRigidBody : MonoBehaviour
    {
        /// <summary>
        /// The hand's physical body; the first Rigidbody below this transform when left empty.
        /// </summary>
        public Rigidbody body;

        Vector3 _bodyLocalPosition = Vector3.zero;
        Quaternion _bodyLocalRotation = Quaternion.identity;
        Rigidbody _measuredBody;

        Vector3 TargetPosition => transform.TransformPoint(_bodyLocalPosition);
        Quaternion TargetRotation => transform.rotation * _bodyLocalRotation;

        void Awake()
        {
            if (body == null)
            {
                body = GetComponentInChildren<Rigidbody>(true);
            }
            MeasureOffset();
        }

        /// <summary>
        /// Records the body's pose relative to this transform, once per assigned body.
        /// </summary>
        void MeasureOffset()
        {
            if (body != null && body != _measuredBody)
            {
                _measuredBody = body;
                _bodyLocalPosition = transform.InverseTransformPoint(body.transform.position);
                _bodyLocalRotation = Quaternion.Inverse(transform.rotation) * body.transform.rotation;
            }
        }

        void FixedUpdate()
        {
            if (body == null)
            {
                return;
            }
            MeasureOffset();
            body.MovePosition(TargetPosition);
            body.MoveRotation(TargetRotation);
        }

        /// <summary>
        /// Moves the body to the current pose straight away, for when the hand's offsets change
        /// (e.g. after controller calibration), and stops any motion it had.
        /// </summary>
        public void Refresh()
        {
            if (body == null)
            {
                return;
            }
            MeasureOffset();
            Vector3 position = TargetPosition;
            Quaternion rotation = TargetRotation;
            body.transform.position = position;
            body.transform.rotation = rotation;
            body.position = position;
            body.rotation = rotation;
            if (!body.isKinematic)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }
    }
}
