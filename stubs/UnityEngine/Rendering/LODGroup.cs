// Stand-in for UnityEngine.LODGroup and LOD (Unity engine), written for this project: plain, holds
// the levels of detail; no level is switched.
using System;

namespace UnityEngine
{
    public enum LODFadeMode
    {
        None = 0,
        CrossFade = 1,
        SpeedTree = 2
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] m_LODs = new LOD[0];
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private float m_Size = 1f;
        [SerializeField] private Vector3 m_LocalReferencePoint;
        [SerializeField] private LODFadeMode m_FadeMode = LODFadeMode.None;
        [SerializeField] private bool m_AnimateCrossFading;
        private int m_ForcedLOD = -1;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public int lodCount { get { return m_LODs.Length; } }

        public float size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public Vector3 localReferencePoint
        {
            get { return m_LocalReferencePoint; }
            set { m_LocalReferencePoint = value; }
        }

        public LODFadeMode fadeMode
        {
            get { return m_FadeMode; }
            set { m_FadeMode = value; }
        }

        public bool animateCrossFading
        {
            get { return m_AnimateCrossFading; }
            set { m_AnimateCrossFading = value; }
        }

        public LOD[] GetLODs()
        {
            LOD[] copy = new LOD[m_LODs.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = m_LODs[i];
                copy[i].renderers = m_LODs[i].renderers == null ? new Renderer[0] : (Renderer[])m_LODs[i].renderers.Clone();
            }
            return copy;
        }

        public void SetLODs(LOD[] lods)
        {
            if (lods == null) throw new ArgumentNullException("lods");
            LOD[] copy = new LOD[lods.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = lods[i];
                copy[i].renderers = lods[i].renderers == null ? new Renderer[0] : (Renderer[])lods[i].renderers.Clone();
            }
            m_LODs = copy;
        }

        public void RecalculateBounds() { }

        public void ForceLOD(int index) { m_ForcedLOD = index; }
    }
}
