// Stand-in for UnityEngine.Light and LightProbes (Unity engine), written for this project: plain,
// they hold their values; nothing is lit.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
        Rectangle = 3,
        Disc = 4
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum LightRenderMode
    {
        Auto = 0,
        ForcePixel = 1,
        ForceVertex = 2
    }

    public enum LightmapBakeType
    {
        Realtime = 4,
        Baked = 2,
        Mixed = 1
    }

    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_BounceIntensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_SpotAngle = 30f;
        [SerializeField] private float m_InnerSpotAngle = 21.8f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private float m_ShadowStrength = 1f;
        [SerializeField] private float m_ShadowBias = 0.05f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private LightRenderMode m_RenderMode = LightRenderMode.Auto;
        [SerializeField] private LightmapBakeType m_LightmapBakeType = LightmapBakeType.Realtime;
        [SerializeField] private float m_ColorTemperature = 6570f;
        [SerializeField] private bool m_UseColorTemperature;

        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float bounceIntensity { get { return m_BounceIntensity; } set { m_BounceIntensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public float spotAngle { get { return m_SpotAngle; } set { m_SpotAngle = value; } }
        public float innerSpotAngle { get { return m_InnerSpotAngle; } set { m_InnerSpotAngle = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
        public float shadowStrength { get { return m_ShadowStrength; } set { m_ShadowStrength = value; } }
        public float shadowBias { get { return m_ShadowBias; } set { m_ShadowBias = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public LightRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public LightmapBakeType lightmapBakeType { get { return m_LightmapBakeType; } set { m_LightmapBakeType = value; } }
        public float colorTemperature { get { return m_ColorTemperature; } set { m_ColorTemperature = value; } }
        public bool useColorTemperature { get { return m_UseColorTemperature; } set { m_UseColorTemperature = value; } }
    }

    public sealed class LightProbes : Object
    {
        private LightProbes() { }

        public int count { get { return 0; } }

        public static void Tetrahedralize() { }

        public static void TetrahedralizeAsync() { }
    }
}
