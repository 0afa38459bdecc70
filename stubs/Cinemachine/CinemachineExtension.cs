// Stand-in for Cinemachine.CinemachineExtension (Cinemachine 2), written for this project: a
// component beside a virtual camera that adjusts its state after a pipeline stage.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineExtension : MonoBehaviour
    {
        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (enabled) PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
        }

        internal abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
