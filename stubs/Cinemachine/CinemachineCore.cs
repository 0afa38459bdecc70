// Stand-in for Cinemachine.CinemachineCore (Cinemachine 2), written for this project: the enabled
// virtual cameras, in priority order (among equal priorities the most recently enabled first), and
// the active brains.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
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
        private readonly List<CinemachineBrain> m_ActiveBrains = new List<CinemachineBrain>();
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

        public int BrainCount { get { return m_ActiveBrains.Count; } }

        public CinemachineBrain GetActiveBrain(int index) { return m_ActiveBrains[index]; }

        public bool IsLive(ICinemachineCamera vcam)
        {
            foreach (CinemachineBrain b in m_ActiveBrains)
            {
                if (b != null && b.IsLive(vcam)) return true;
            }
            return false;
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

        internal void AddActiveBrain(CinemachineBrain brain)
        {
            m_ActiveBrains.Remove(brain);
            m_ActiveBrains.Insert(0, brain);
        }

        internal void RemoveActiveBrain(CinemachineBrain brain) { m_ActiveBrains.Remove(brain); }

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
