// Stand-in for Cinemachine.CinemachineComposer (Cinemachine 2), written for this project: the Aim
// stage that turns the camera so the LookAt target sits at (m_ScreenX, m_ScreenY) on screen (0,0 the
// top left, 0.5 the centre); no dead zones, no damping.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineComposer : CinemachineComponentBase
    {
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;

        internal override bool IsValid { get { return enabled && LookAtTarget != null; } }

        internal override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Aim; } }

        internal override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            Transform target = LookAtTarget;
            if (target == null) return;
            Vector3 aim = target.position;
            Vector3 dir = aim - curState.RawPosition;
            if (dir.sqrMagnitude < 0.000001f) return;
            Quaternion look = Quaternion.LookRotation(dir, curState.ReferenceUp);

            // Turn away from the target so that it shows at the screen point asked for.
            float vFov = curState.Lens.FieldOfView;
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
            float tanV = Mathf.Tan(vFov * 0.5f * Mathf.Deg2Rad);
            float yaw = Mathf.Atan((m_ScreenX - 0.5f) * 2f * tanV * aspect) * Mathf.Rad2Deg;
            float pitch = Mathf.Atan((m_ScreenY - 0.5f) * 2f * tanV) * Mathf.Rad2Deg;
            curState.RawOrientation = look * Quaternion.Euler(-pitch, -yaw, 0f);
            curState.ReferenceLookAt = aim;
            curState.HasLookAt = true;
        }
    }
}
