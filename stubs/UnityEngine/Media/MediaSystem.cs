// Part of the stand-in for the Unity engine, written for this project: moves the audio sources,
// directors and video players along with the frames (after the Update phase) and puts their static
// state back to the engine's defaults when the host resets the engine.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class MediaSystem
    {
#pragma warning disable CA2255 // the stand-in hooks itself into the frame loop when loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Engine.OnUpdate += Frame;
            Engine.OnReset += Reset;
        }

        private static void Frame()
        {
            AudioSource.AdvanceAll(Time.unscaledDeltaTime);
            Playables.PlayableDirector.AdvanceAll();
            Video.VideoPlayer.AdvanceAll(Time.unscaledDeltaTime);
        }

        private static void Reset()
        {
            AudioListener.Reset();
            AudioSource.ResetAll();
            Playables.PlayableDirector.ResetAll();
            Video.VideoPlayer.ResetAll();
            Profiling.Profiler.enabled = false;
        }
    }
}
