// Part of the stand-in for the Unity engine, written for this project: hooks the rendering
// stand-ins into the frame loop (the cameras' render event after LateUpdate) and puts their static
// state back to the engine's defaults when the host resets the engine.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class RenderingSystem
    {
#pragma warning disable CA2255 // the stand-in hooks itself into the frame loop when loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Engine.OnReset += Reset;
            Engine.OnLateUpdate += Rendering.RenderPipelineManager.RenderFrame;
        }

        private static void Reset()
        {
            Screen.Reset();
            Cursor.Reset();
            RenderSettings.Reset();
            QualitySettings.Reset();
            Rendering.RenderPipelineManager.Reset();
            Shader.ResetGlobals();
            RenderTexture.ResetAll();
            Camera.ResetAll();
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }
    }
}
