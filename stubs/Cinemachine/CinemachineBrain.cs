// Stand-in for Cinemachine.CinemachineBrain (Cinemachine 2), written for this project: each
// LateUpdate it makes live the enabled virtual camera of highest priority whose layer the output
// camera renders (the most recently enabled one among equals), updates the enabled virtual cameras,
// and puts its own transform and the output camera's lens at the live camera's state. Blends are
// not computed: a change of live camera is a cut.
using UnityEngine;

namespace Cinemachine
{
    [DisallowMultipleComponent]
    public class CinemachineBrain : MonoBehaviour
    {
        private Camera OutputCamera { get { return GetComponent<Camera>(); } }

        /// <summary>Chooses the live camera and moves the output to it.</summary>
        private void LateUpdate()
        {
            float deltaTime = Time.deltaTime;
            Vector3 up = Vector3.up;
            CinemachineCore core = CinemachineCore.Instance;

            CinemachineVirtualCameraBase chosen = TopCameraFromPriorityQueue();

            for (int i = core.VirtualCameraCount - 1; i >= 0; i--) core.GetVirtualCamera(i).UpdateCameraState(up, deltaTime);

            if (chosen == null) return;
            CameraState state = chosen.State;
            transform.position = state.RawPosition;
            transform.rotation = state.RawOrientation;
            Camera cam = OutputCamera;
            if (cam != null)
            {
                cam.fieldOfView = state.Lens.FieldOfView;
                cam.nearClipPlane = state.Lens.NearClipPlane;
                cam.farClipPlane = state.Lens.FarClipPlane;
                cam.orthographicSize = state.Lens.OrthographicSize;
            }
        }

        private CinemachineVirtualCameraBase TopCameraFromPriorityQueue()
        {
            CinemachineCore core = CinemachineCore.Instance;
            Camera cam = OutputCamera;
            int mask = cam != null ? cam.cullingMask : -1;
            int count = core.VirtualCameraCount;
            for (int i = 0; i < count; i++)
            {
                CinemachineVirtualCameraBase vcam = core.GetVirtualCamera(i);
                if (vcam != null && vcam.isActiveAndEnabled && (mask & (1 << vcam.gameObject.layer)) != 0) return vcam;
            }
            return null;
        }
    }
}
