// Stand-in for UnityEngine.Rendering's pipeline types (RenderPipelineAsset, GraphicsSettings,
// RenderPipelineManager, ScriptableRenderContext) and shader state enums (Unity engine), written for
// this project: plain. Rendering a camera draws nothing; it raises the manager's camera event (then
// the OnPostRender message of the camera's scripts), and the frame loop renders the enabled cameras once a frame, after LateUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Geometry = 2000,
        Transparent = 3000
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    /// <summary>Handed to the render event; there is nothing to submit to.</summary>
    public struct ScriptableRenderContext
    {
    }

    public static class GraphicsSettings
    {
        /// <summary>The current quality level's asset (a destroyed one counts as none).</summary>
        public static RenderPipelineAsset currentRenderPipeline
        {
            get
            {
                RenderPipelineAsset a = QualitySettings.renderPipeline;
                return a != null ? a : null;
            }
        }
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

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

        /// <summary>One camera's render: its event.</summary>
        internal static void RenderCamera(Camera camera)
        {
            ScriptableRenderContext context = new ScriptableRenderContext();
            if (beginCameraRendering != null) Guarded(() => beginCameraRendering(context, camera));
        }

        /// <summary>The frame's render, after LateUpdate: every enabled camera in depth order, then the OnPostRender message of its scripts.</summary>
        internal static void RenderFrame()
        {
            List<Camera> cameras = Camera.RenderOrder();
            foreach (Camera c in cameras)
            {
                if (c == null || !c.isActiveAndEnabled) continue;
                RenderCamera(c);
                foreach (MonoBehaviour b in c.GetComponents<MonoBehaviour>())
                {
                    if (b.isActiveAndEnabled) Guarded(() => Messages.Call(b, "OnPostRender"));
                }
            }
        }

        internal static void Reset()
        {
            beginCameraRendering = null;
        }
    }
}
