// Stand-in for UnityEngine.Rendering's pipeline types (RenderPipelineAsset, GraphicsSettings,
// RenderPipelineManager, ScriptableRenderContext) and shader state enums (Unity engine), written for
// this project: plain. Rendering a camera draws nothing; it raises the manager's events, and the
// frame loop renders the enabled cameras once a frame, after LateUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        GeometryLast = 2500,
        Transparent = 3000,
        Overlay = 4000
    }

    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    /// <summary>Handed to the render events; there is nothing to submit to.</summary>
    public struct ScriptableRenderContext
    {
        public void Submit() { }

        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) { }
    }

    public static class GraphicsSettings
    {
        /// <summary>The pipeline asset used when the quality level has none.</summary>
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        public static RenderPipelineAsset renderPipelineAsset
        {
            get { return defaultRenderPipeline; }
            set { defaultRenderPipeline = value; }
        }

        /// <summary>The current quality level's asset, or the default one.</summary>
        public static RenderPipelineAsset currentRenderPipeline
        {
            get
            {
                RenderPipelineAsset a = QualitySettings.renderPipeline;
                return a != null ? a : defaultRenderPipeline;
            }
        }

        public static bool lightsUseLinearIntensity { get; set; }

        public static bool useScriptableRenderPipelineBatching { get; set; }

        internal static void Reset()
        {
            defaultRenderPipeline = null;
            lightsUseLinearIntensity = true;
            useScriptableRenderPipelineBatching = true;
        }
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        public static RenderPipeline currentPipeline { get { return null; } }

        private static void Guarded(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>One camera's render: its events, with Camera.current set meanwhile.</summary>
        internal static void RenderCamera(Camera camera)
        {
            ScriptableRenderContext context = new ScriptableRenderContext();
            Camera previous = Camera.current;
            Camera.current = camera;
            try
            {
                if (beginCameraRendering != null) Guarded(() => beginCameraRendering(context, camera));
                if (endCameraRendering != null) Guarded(() => endCameraRendering(context, camera));
            }
            finally
            {
                Camera.current = previous;
            }
        }

        /// <summary>The frame's render, after LateUpdate: every enabled camera in depth order.</summary>
        internal static void RenderFrame()
        {
            if (beginFrameRendering == null && endFrameRendering == null && beginCameraRendering == null && endCameraRendering == null) return;
            List<Camera> cameras = Camera.RenderOrder();
            Camera[] array = cameras.ToArray();
            ScriptableRenderContext context = new ScriptableRenderContext();
            if (beginFrameRendering != null) Guarded(() => beginFrameRendering(context, array));
            foreach (Camera c in cameras)
            {
                if (c != null && c.isActiveAndEnabled) RenderCamera(c);
            }
            if (endFrameRendering != null) Guarded(() => endFrameRendering(context, array));
        }

        internal static void Reset()
        {
            beginFrameRendering = null;
            endFrameRendering = null;
            beginCameraRendering = null;
            endCameraRendering = null;
        }
    }

    public abstract class RenderPipeline
    {
    }
}
