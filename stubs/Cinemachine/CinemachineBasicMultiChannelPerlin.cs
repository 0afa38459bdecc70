// Stand-in for Cinemachine.CinemachineBasicMultiChannelPerlin (Cinemachine 2), written for this
// project: plain, holds the noise profile; it adds no shake to the camera.
namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;

        internal override bool IsValid { get { return enabled && m_NoiseProfile != null; } }

        internal override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Noise; } }

        internal override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
        }
    }
}
