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
        public enum UpdateMethod
        {
            FixedUpdate,
            LateUpdate,
            SmartUpdate,
            ManualUpdate
        }

        public bool m_IgnoreTimeScale;
        public Transform m_WorldUpOverride;
        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        private ICinemachineCamera m_ActiveCamera;

        public Camera OutputCamera { get { return GetComponent<Camera>(); } }

        public ICinemachineCamera ActiveVirtualCamera
        {
            get { return m_ActiveCamera != null && m_ActiveCamera.IsValid ? m_ActiveCamera : null; }
        }

        public bool IsBlending { get { return false; } }

        public Vector3 DefaultWorldUp
        {
            get { return m_WorldUpOverride != null ? m_WorldUpOverride.up : Vector3.up; }
        }

        public bool IsLive(ICinemachineCamera vcam)
        {
            return vcam != null && ReferenceEquals(vcam, ActiveVirtualCamera);
        }

        protected virtual void OnEnable()
        {
            CinemachineCore.Instance.AddActiveBrain(this);
        }

        protected virtual void OnDisable()
        {
            CinemachineCore.Instance.RemoveActiveBrain(this);
        }

        private void LateUpdate()
        {
            if (m_UpdateMethod != UpdateMethod.ManualUpdate) ManualUpdate();
        }

        /// <summary>Chooses the live camera and moves the output to it.</summary>
        public void ManualUpdate()
        {
            float deltaTime = m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            Vector3 up = DefaultWorldUp;
            CinemachineCore core = CinemachineCore.Instance;

            ICinemachineCamera chosen = TopCameraFromPriorityQueue();
            m_ActiveCamera = chosen;

            for (int i = core.VirtualCameraCount - 1; i >= 0; i--) core.GetVirtualCamera(i).UpdateCameraState(up, deltaTime);

            if (chosen == null) return;
            CameraState state = chosen.State;
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;
            Camera cam = OutputCamera;
            if (cam != null)
            {
                cam.fieldOfView = state.Lens.FieldOfView;
                cam.nearClipPlane = state.Lens.NearClipPlane;
                cam.farClipPlane = state.Lens.FarClipPlane;
                cam.orthographicSize = state.Lens.OrthographicSize;
            }
        }

        private ICinemachineCamera TopCameraFromPriorityQueue()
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
