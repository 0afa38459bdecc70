// Stand-in for Cinemachine.CinemachineBasicMultiChannelPerlin (Cinemachine 2), written for this
// project: plain, holds the noise profile and gains; it adds no shake to the camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public Vector3 m_PivotOffset = Vector3.zero;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;

        public override bool IsValid { get { return enabled && m_NoiseProfile != null; } }

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Noise; } }

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
        }
    }
}
