// Stand-in for UnityEngine.Skybox (Unity engine), written for this project: plain, holds its material.

namespace UnityEngine
{
    public sealed class Skybox : Behaviour
    {
        [SerializeField] private Material m_CustomSkybox;

        public Material material
        {
            get { return m_CustomSkybox; }
            set { m_CustomSkybox = value; }
        }
    }
}
