/*
 * On-device XR debug panel that shows the eye render-target size, a smoothed GPU frame time and
 * the frame rate, and lets UI controls set URP render scale, HDR, post-processing, anti-aliasing
 * and foveated rendering. Awake wires the render-scale slider and applies each toggle's current
 * state once, so settings match the UI from the start. Display readings and foveation changes only
 * take effect when exactly one XR display subsystem is present.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;
using TMPro;

public class XRDebugControls : JMonoBehaviour
{
    private PropertyController< int >  resProp = new PropertyController< int >( 1 );

    public TMP_Text TextGpuTime;
    public TMP_Text TextFPS;
    public TMP_Text TextEyeResolution;

    public Toggle Toggle_PostFXToggle;
    public Toggle Toggle_HDRToggle;
    public Toggle ToggleFR;
    public Toggle ToggleGaze;

    List<XRDisplaySubsystem> xrDisplays = new List<XRDisplaySubsystem>();

    /// <summary>
    /// Looked up on every access from the current quality level; it is null when that level's
    /// pipeline asset is not URP.
    /// </summary>
    public UniversalRenderPipelineAsset urpAsset => QualitySettings.GetRenderPipelineAssetAt( QualitySettings.GetQualityLevel() ) as UniversalRenderPipelineAsset;

    private System.Text.StringBuilder strBuilderGpu = new System.Text.StringBuilder( 128 );
    float emaGpuTime;

    public ComboSliderController resSlider;

    /// <summary>
    /// Slider index 0 to 3 picks one of these scales, and their text forms become the slider
    /// labels.
    /// </summary>
    float[] _resValues = { 0.75f, 1, 1.25f, 1.5f}; 
    private string[] _resLabels;

    const double k_UpdateInterval = 0.5;

    System.Diagnostics.Stopwatch m_Watch;
    double m_FrameTimer = 0;
    int m_FrameCounter = 0;
    int m_Fps = 0;

    public void Awake()
    {
        _resLabels = new string[ _resValues.Length ];
        for ( int i = 0; i < _resLabels.Length; i++ )
        _resLabels[ i ] = _resValues[ i ].ToString();

        resSlider.Bind( resProp, new Vector2Int( 0, _resValues.Length - 1 ), _resLabels );

        // Each slider move writes the chosen scale straight to the active URP asset.
        resProp.OnValueChanged += ( x ) =>
        {
            urpAsset.renderScale = _resValues[ x ];
            JLog( "RenderScale=" + urpAsset.renderScale );
        };

        ToggleHDR();
        TogglePostFX();
        ToggleFoveatedRendering();
        ToggleEyeTracking();

        m_Watch = new System.Diagnostics.Stopwatch();
        m_Watch.Start();
    }

    public void Update()
    {
        SubsystemManager.GetSubsystems( xrDisplays );

        if ( xrDisplays.Count == 1 )
        {
            if ( xrDisplays[ 0 ].GetRenderPassCount() > 0 )
            {
                xrDisplays[ 0 ].GetRenderPass( 0, out XRDisplaySubsystem.XRRenderPass renderPass );
                int width = renderPass.renderTargetDesc.width;
                int height = renderPass.renderTargetDesc.height;
                TextEyeResolution.text = string.Format( "{0} x {1}", width, height ); 

                if ( xrDisplays[ 0 ].TryGetAppGPUTimeLastFrame( out float gpuTimeLastFrame ) )
                {
                    // Exponential average in ms weighting each sample by 0.01, e.g. an average of
                    // 10 ms and a sample of 0.012 s gives 10.02 ms.
                    emaGpuTime = Mathf.Lerp( emaGpuTime, gpuTimeLastFrame * 1000, 0.01f );
                    strBuilderGpu.Clear();
                    strBuilderGpu.AppendFormat( "{0,2:F1} ms", emaGpuTime );
                    TextGpuTime.text = strBuilderGpu.ToString();
                }
            }
        }

        m_FrameCounter++;
        // Time since the previous Update is added and the stopwatch restarted, so m_FrameTimer
        // covers the frames counted in m_FrameCounter.
        m_FrameTimer += m_Watch.Elapsed.TotalSeconds;
        m_Watch.Reset();
        m_Watch.Start();

        if ( m_FrameTimer >= k_UpdateInterval )
        {
            // Once half a second has built up, fps is the count over 0.5 s and only the overshoot
            // carries over: e.g. 33 frames in 0.55 s gives 66 fps, removes int(33 × 0.5 / 0.55) =
            // 30 frames and leaves 3 frames and 0.05 s.
            m_Fps = (int)( m_FrameCounter / k_UpdateInterval );
            m_FrameCounter = m_FrameCounter -(int)( m_FrameCounter * ( k_UpdateInterval / m_FrameTimer ) );
            m_FrameTimer -= k_UpdateInterval;
        }

        TextFPS.text = m_Fps.ToString();
    }

    public void ToggleHDR()
    {
        urpAsset.supportsHDR = Toggle_HDRToggle.isOn;
    }

    public void TogglePostFX()
    {
        Camera.main.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = Toggle_PostFXToggle.isOn;
    }

    public void ToggleFoveatedRendering()
    {
        SubsystemManager.GetSubsystems(xrDisplays);
        if( xrDisplays.Count == 1)
        {
            // Full foveation when the toggle is on, none when off.
            xrDisplays[ 0 ].foveatedRenderingLevel = ToggleFR.isOn ? 1.0f : 0.0f;
        }
    }

    public void ToggleEyeTracking()
    {
        SubsystemManager.GetSubsystems( xrDisplays );
        if ( xrDisplays.Count == 1 )
        {
            // Gaze may steer foveation only while the toggle is on.
            xrDisplays[ 0 ].foveatedRenderingFlags = ToggleGaze.isOn ? XRDisplaySubsystem.FoveatedRenderingFlags.GazeAllowed : XRDisplaySubsystem.FoveatedRenderingFlags.None;
        }
    }

    public void DropdownAA( Dropdown dropDown )
    {
        AntialiasingMode ConvertAA( int dropdownValue )
        {
            switch ( dropdownValue )
            {
                case 0:
                    return AntialiasingMode.None;

                case 1:
                    return AntialiasingMode.FastApproximateAntialiasing;

                case 2:
                    return AntialiasingMode.SubpixelMorphologicalAntiAliasing;

                case 3:
                    return AntialiasingMode.TemporalAntiAliasing;

                default:
                    // Dropdown indices above 3 fall back to no anti-aliasing.
                    return AntialiasingMode.None;
            }
        }

        Camera.main.GetComponent<UniversalAdditionalCameraData>().antialiasing = ConvertAA( dropDown.value );
    }

    public void DropdownResolutionScale( Dropdown dropDown )
    {
        float ConvertResScale( int dropdownValue )
        {
            switch ( dropdownValue )
            {
                case 0:
                    return 2.0f;

                case 1:
                    return 1.75f;

                case 2:
                    return 1.5f;

                case 3:
                    return 1.25f;

                case 4:
                    return 1.0f;

                case 5:
                    return 0.75f;

                case 6:
                    return 0.5f;

                default:
                    return 1.0f;
            }
        }

        // Indices 0 to 6 step the scale from 2.0 down to 0.5 in quarters, any other gives 1.0;
        // this writes the same renderScale as the slider without moving it, so whichever control
        // changed last wins.
        urpAsset.renderScale = ConvertResScale( dropDown.value );
    }
}
