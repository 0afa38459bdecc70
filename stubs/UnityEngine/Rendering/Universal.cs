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

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private float m_RenderScale = 1f;
        [SerializeField] private int m_MSAA = 1;
        [SerializeField] private bool m_SupportsHDR = true;
        [SerializeField] private int m_AdditionalLightsPerObjectLimit = 4;
        [SerializeField] private int m_MainLightShadowmapResolution = 2048;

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
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private CameraRenderType m_CameraType = CameraRenderType.Base;
        [SerializeField] private List<Camera> m_Cameras = new List<Camera>();
        [SerializeField] private bool m_RenderPostProcessing;
        [SerializeField] private AntialiasingMode m_Antialiasing = AntialiasingMode.None;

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
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        /// <summary>
        /// URP's ColorAdjustments also has colorFilter and hueShift, which this stub does not.
        /// </summary>
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        /// <summary>
        /// URP's WhiteBalance also has tint, which this stub does not.
        /// </summary>
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
