// Stand-in for UnityEngine.XR.Management.XRGeneralSettings (XR Plugin Management package), written
// for this project: the settings asset, made when first asked for.
namespace UnityEngine.XR.Management
{
    public sealed class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings s_Instance;
        private XRManagerSettings m_Manager;

        public static XRGeneralSettings Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = CreateInstance<XRGeneralSettings>();
                return s_Instance;
            }
        }

        public XRManagerSettings Manager
        {
            get
            {
                if (m_Manager == null) m_Manager = CreateInstance<XRManagerSettings>();
                return m_Manager;
            }
            set { m_Manager = value; }
        }
    }
}
