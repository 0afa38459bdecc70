/*
 * While the handle is grabbed, moves this object by the offset between the hand's body and the
 * handle's hand pose, then projects it onto axisConstraint's local Z axis.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class HandInteractionWithConstraints : MonoBehaviour
    {
        public HandHandle handle;
        public Transform axisConstraint;

        protected void Update()
        {
            if (handle.Grabbed)
            {
                transform.Translate(handle.HandRigidBody.position - handle.Position,Space.World);
                var localPos = axisConstraint.InverseTransformPoint(transform.position);
                localPos.x = localPos.y = 0.0f;
                // Limits travel to between -1 and 1 local units of the constraint.
                localPos.z = Mathf.Clamp(localPos.z, -1.0f,1.0f);
                transform.position = axisConstraint.TransformPoint(localPos);
            }
        }
    }
}
