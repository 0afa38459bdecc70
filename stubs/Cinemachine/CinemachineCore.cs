// Stand-in for Cinemachine.CinemachineCore (Cinemachine 2), written for this project: the enabled
// virtual cameras, in priority order (among equal priorities the most recently enabled first).
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// Each time Engine.OnReset is raised, the handler subscribed here replaces the instance and
    /// drops its list of active cameras; Cinemachine's own singleton is created once and is never
    /// replaced.
    /// </summary>
    internal sealed class CinemachineCore
    {
        public enum Stage
        {
            Body,
            Aim,
            Noise,
            Finalize
        }

        private static CinemachineCore s_Instance;

        private readonly List<CinemachineVirtualCameraBase> m_ActiveCameras = new List<CinemachineVirtualCameraBase>();
        private readonly Dictionary<CinemachineVirtualCameraBase, int> m_ActivationStamps = new Dictionary<CinemachineVirtualCameraBase, int>();
        private int m_Stamp;

        public static CinemachineCore Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new CinemachineCore();
                    Engine.OnReset += () => s_Instance = new CinemachineCore();
                }
                return s_Instance;
            }
        }

        public int VirtualCameraCount
        {
            get { SortCameras(); return m_ActiveCameras.Count; }
        }

        /// <summary>The index-th enabled virtual camera in priority order.</summary>
        public CinemachineVirtualCameraBase GetVirtualCamera(int index)
        {
            SortCameras();
            return m_ActiveCameras[index];
        }

        internal void AddActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            m_ActiveCameras.Remove(vcam);
            m_ActiveCameras.Add(vcam);
            m_ActivationStamps[vcam] = ++m_Stamp;
        }

        internal void RemoveActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            m_ActiveCameras.Remove(vcam);
            m_ActivationStamps.Remove(vcam);
        }

        private void SortCameras()
        {
            m_ActiveCameras.RemoveAll(c => c == null);
            m_ActiveCameras.Sort((a, b) =>
            {
                int p = b.Priority.CompareTo(a.Priority);
                return p != 0 ? p : m_ActivationStamps[b].CompareTo(m_ActivationStamps[a]);
            });
        }
    }
}
