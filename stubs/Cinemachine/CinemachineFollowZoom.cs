// Stand-in for Cinemachine.CinemachineFollowZoom (Cinemachine 2), written for this project: an
// extension that sets the field of view so that m_Width metres at the LookAt target's distance fill
// the screen height, clamped to m_MinFOV..m_MaxFOV; no damping.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFollowZoom : CinemachineExtension
    {
        public float m_Width = 2f;
        public float m_MinFOV = 3f;
        public float m_MaxFOV = 60f;

        internal override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage != CinemachineCore.Stage.Aim) return;
            float distance = state.HasLookAt ? Vector3.Distance(state.ReferenceLookAt, state.RawPosition) : 0f;
            if (distance <= 0.0001f) return;
            float fov = 2f * Mathf.Atan(Mathf.Max(0f, m_Width) * 0.5f / distance) * Mathf.Rad2Deg;
            state.Lens.FieldOfView = Mathf.Clamp(fov, m_MinFOV, m_MaxFOV);
        }
    }
}
