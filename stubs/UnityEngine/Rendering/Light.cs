// Stand-in for UnityEngine.Light and LightProbes (Unity engine), written for this project: plain,
// they hold their values; nothing is lit.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] private int m_CullingMask = -1;
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
    }

    public sealed class LightProbes : Object
    {
        private LightProbes() { }

        public static void TetrahedralizeAsync() { }
    }
}
