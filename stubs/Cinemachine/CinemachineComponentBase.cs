// Stand-in for Cinemachine.CinemachineComponentBase (Cinemachine 2), written for this project: a
// pipeline stage (Body, Aim, Noise) of a virtual camera that changes its computed state.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        internal CinemachineVirtualCameraBase VirtualCamera
        {
            get { return GetComponentInParent<CinemachineVirtualCameraBase>(); }
        }

        internal Transform FollowTarget
        {
            get { CinemachineVirtualCameraBase v = VirtualCamera; return v == null ? null : v.Follow; }
        }

        internal Transform LookAtTarget
        {
            get { CinemachineVirtualCameraBase v = VirtualCamera; return v == null ? null : v.LookAt; }
        }

        internal abstract bool IsValid { get; }

        internal abstract CinemachineCore.Stage Stage { get; }

        internal abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }
}
