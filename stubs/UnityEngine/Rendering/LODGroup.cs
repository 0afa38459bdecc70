// Stand-in for UnityEngine.LODGroup and LOD (Unity engine), written for this project: plain, holds
// the levels of detail; no level is switched.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] m_LODs = new LOD[0];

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

        /// <summary>
        /// Heights are stored in whatever order they are given, with no check that each level's
        /// height is below the one before, which Unity's SetLODs does check.
        /// </summary>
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
    }
}
