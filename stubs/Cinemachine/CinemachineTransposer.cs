// Stand-in for Cinemachine.CinemachineTransposer (Cinemachine 2), written for this project: the Body
// stage that puts the camera at m_FollowOffset from the Follow target, in the target's frame turned
// only about the world up (Cinemachine's default binding mode); no damping.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);

        internal override bool IsValid { get { return enabled && FollowTarget != null; } }

        internal override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }

        internal override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = FollowTarget;
            if (target == null) return;
            curState.RawPosition = target.position + YawOnly(target.forward, curState.ReferenceUp) * m_FollowOffset;
        }

        private static Quaternion YawOnly(Vector3 forward, Vector3 up)
        {
            Vector3 flat = Vector3.ProjectOnPlane(forward, up);
            return flat.sqrMagnitude < 0.000001f ? Quaternion.identity : Quaternion.LookRotation(flat, up);
        }
    }
}
