// Stand-in for Cinemachine.ICinemachineCamera (Cinemachine 2), written for this project.
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
        void UpdateCameraState(Vector3 worldUp, float deltaTime);
    }
}
