// Stand-in for Cinemachine.CinemachineVirtualCameraBase (Cinemachine 2), written for this project:
// priority and registration with CinemachineCore while the camera is enabled and active.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        [SerializeField] private int m_Priority = 10;

        private int m_LastUpdateFrame = -1;

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public abstract Transform LookAt { get; set; }

        public abstract Transform Follow { get; set; }

        internal abstract CameraState State { get; }

        /// <summary>Computes the state once a frame, however many brains ask.</summary>
        internal void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (m_LastUpdateFrame == Time.frameCount) return;
            m_LastUpdateFrame = Time.frameCount;
            InternalUpdateCameraState(worldUp, deltaTime);
        }

        internal abstract void InternalUpdateCameraState(Vector3 worldUp, float deltaTime);

        protected virtual void OnEnable()
        {
            CinemachineCore.Instance.AddActiveCamera(this);
        }

        protected virtual void OnDisable()
        {
            CinemachineCore.Instance.RemoveActiveCamera(this);
        }
    }
}
