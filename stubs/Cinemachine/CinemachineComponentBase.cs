// Stand-in for Cinemachine.CinemachineComponentBase (Cinemachine 2), written for this project: a
// pipeline stage (Body, Aim, Noise) of a virtual camera that changes its computed state.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera
        {
            get { return GetComponentInParent<CinemachineVirtualCameraBase>(); }
        }

        public Transform FollowTarget
        {
            get { CinemachineVirtualCameraBase v = VirtualCamera; return v == null ? null : v.Follow; }
        }

        public Transform LookAtTarget
        {
            get { CinemachineVirtualCameraBase v = VirtualCamera; return v == null ? null : v.LookAt; }
        }

        public abstract bool IsValid { get; }

        public abstract CinemachineCore.Stage Stage { get; }

        public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }
}
