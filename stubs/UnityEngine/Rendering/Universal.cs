// Stand-in for the Universal Render Pipeline's settings types (UniversalRenderPipelineAsset,
// UniversalAdditionalCameraData, the post-processing components) of the URP package, written for
// this project: plain, holds their values. UniversalRenderer itself is in stubs/UniversalRenderer/.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType
    {
        Base = 0,
        Overlay = 1
    }

    public enum AntialiasingMode
    {
        None = 0,
        FastApproximateAntialiasing = 1,
        SubpixelMorphologicalAntiAliasing = 2,
        TemporalAntiAliasing = 3
    }

    public enum AntialiasingQuality
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private float m_RenderScale = 1f;
        [SerializeField] private int m_MSAA = 1;
        [SerializeField] private bool m_SupportsHDR = true;
        [SerializeField] private int m_AdditionalLightsPerObjectLimit = 4;
        [SerializeField] private int m_MainLightShadowmapResolution = 2048;
        [SerializeField] private int m_AdditionalLightsShadowmapResolution = 2048;
        [SerializeField] private float m_ShadowDistance = 50f;
        [SerializeField] private int m_ShadowCascadeCount = 1;
        [SerializeField] private bool m_SupportsCameraDepthTexture;
        [SerializeField] private bool m_SupportsCameraOpaqueTexture;
        [SerializeField] private bool m_SupportsMainLightShadows = true;
        [SerializeField] private bool m_UseSRPBatcher = true;

        public float renderScale
        {
            get { return m_RenderScale; }
            set { m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
        }

        /// <summary>1, 2, 4 or 8.</summary>
        public int msaaSampleCount
        {
            get { return m_MSAA; }
            set { m_MSAA = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 1; }
        }

        public bool supportsHDR
        {
            get { return m_SupportsHDR; }
            set { m_SupportsHDR = value; }
        }

        public int maxAdditionalLightsCount
        {
            get { return m_AdditionalLightsPerObjectLimit; }
            set { m_AdditionalLightsPerObjectLimit = Mathf.Clamp(value, 0, 8); }
        }

        public int mainLightShadowmapResolution
        {
            get { return m_MainLightShadowmapResolution; }
            set { m_MainLightShadowmapResolution = value; }
        }

        public int additionalLightsShadowmapResolution
        {
            get { return m_AdditionalLightsShadowmapResolution; }
            set { m_AdditionalLightsShadowmapResolution = value; }
        }

        public float shadowDistance
        {
            get { return m_ShadowDistance; }
            set { m_ShadowDistance = Mathf.Max(0f, value); }
        }

        public int shadowCascadeCount
        {
            get { return m_ShadowCascadeCount; }
            set { m_ShadowCascadeCount = Mathf.Clamp(value, 1, 4); }
        }

        public bool supportsCameraDepthTexture
        {
            get { return m_SupportsCameraDepthTexture; }
            set { m_SupportsCameraDepthTexture = value; }
        }

        public bool supportsCameraOpaqueTexture
        {
            get { return m_SupportsCameraOpaqueTexture; }
            set { m_SupportsCameraOpaqueTexture = value; }
        }

        public bool supportsMainLightShadows { get { return m_SupportsMainLightShadows; } }

        public bool useSRPBatcher
        {
            get { return m_UseSRPBatcher; }
            set { m_UseSRPBatcher = value; }
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private CameraRenderType m_CameraType = CameraRenderType.Base;
        [SerializeField] private List<Camera> m_Cameras = new List<Camera>();
        [SerializeField] private bool m_RenderPostProcessing;
        [SerializeField] private AntialiasingMode m_Antialiasing = AntialiasingMode.None;
        [SerializeField] private AntialiasingQuality m_AntialiasingQuality = AntialiasingQuality.High;
        [SerializeField] private bool m_RenderShadows = true;
        [SerializeField] private bool m_RequiresDepthTexture;
        [SerializeField] private bool m_RequiresOpaqueTexture;
        [SerializeField] private bool m_StopNaN;
        [SerializeField] private bool m_Dithering;
        [SerializeField] private LayerMask m_VolumeLayerMask = 1;
        [SerializeField] private Transform m_VolumeTrigger;

        public CameraRenderType renderType
        {
            get { return m_CameraType; }
            set { m_CameraType = value; }
        }

        /// <summary>The overlay cameras drawn on top of this base camera.</summary>
        public List<Camera> cameraStack { get { return m_CameraType == CameraRenderType.Base ? m_Cameras : null; } }

        public bool renderPostProcessing
        {
            get { return m_RenderPostProcessing; }
            set { m_RenderPostProcessing = value; }
        }

        public AntialiasingMode antialiasing
        {
            get { return m_Antialiasing; }
            set { m_Antialiasing = value; }
        }

        public AntialiasingQuality antialiasingQuality
        {
            get { return m_AntialiasingQuality; }
            set { m_AntialiasingQuality = value; }
        }

        public bool renderShadows
        {
            get { return m_RenderShadows; }
            set { m_RenderShadows = value; }
        }

        public bool requiresDepthTexture
        {
            get { return m_RequiresDepthTexture; }
            set { m_RequiresDepthTexture = value; }
        }

        public bool requiresColorTexture
        {
            get { return m_RequiresOpaqueTexture; }
            set { m_RequiresOpaqueTexture = value; }
        }

        public bool stopNaN
        {
            get { return m_StopNaN; }
            set { m_StopNaN = value; }
        }

        public bool dithering
        {
            get { return m_Dithering; }
            set { m_Dithering = value; }
        }

        public LayerMask volumeLayerMask
        {
            get { return m_VolumeLayerMask; }
            set { m_VolumeLayerMask = value; }
        }

        public Transform volumeTrigger
        {
            get { return m_VolumeTrigger; }
            set { m_VolumeTrigger = value; }
        }
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
