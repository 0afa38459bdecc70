// Stand-in for Cinemachine.CinemachineTransposer (Cinemachine 2), written for this project: the Body
// stage that puts the camera at m_FollowOffset from the Follow target, in the frame its binding mode
// names; no damping.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public enum BindingMode
        {
            LockToTargetOnAssign = 0,
            LockToTargetWithWorldUp = 1,
            LockToTargetNoRoll = 2,
            LockToTarget = 3,
            WorldSpace = 4,
            SimpleFollowWithWorldUp = 5
        }

        public BindingMode m_BindingMode = BindingMode.LockToTargetWithWorldUp;
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;

        private Transform m_AssignedTarget;
        private Quaternion m_AssignedRotation = Quaternion.identity;

        public override bool IsValid { get { return enabled && FollowTarget != null; } }

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = FollowTarget;
            if (target == null) return;
            curState.RawPosition = target.position + GetReferenceOrientation(target, curState) * m_FollowOffset;
        }

        private Quaternion GetReferenceOrientation(Transform target, CameraState state)
        {
            Vector3 up = state.ReferenceUp;
            switch (m_BindingMode)
            {
                case BindingMode.LockToTargetOnAssign:
                    if (m_AssignedTarget != target)
                    {
                        m_AssignedTarget = target;
                        m_AssignedRotation = target.rotation;
                    }
                    return m_AssignedRotation;
                case BindingMode.LockToTargetWithWorldUp:
                    return YawOnly(target.forward, up);
                case BindingMode.LockToTargetNoRoll:
                    return Quaternion.LookRotation(target.forward, up);
                case BindingMode.LockToTarget:
                    return target.rotation;
                case BindingMode.SimpleFollowWithWorldUp:
                    return YawOnly(target.position - state.RawPosition, up);
                default:
                    return Quaternion.identity;
            }
        }

        private static Quaternion YawOnly(Vector3 forward, Vector3 up)
        {
            Vector3 flat = Vector3.ProjectOnPlane(forward, up);
            return flat.sqrMagnitude < 0.000001f ? Quaternion.identity : Quaternion.LookRotation(flat, up);
        }
    }
}
