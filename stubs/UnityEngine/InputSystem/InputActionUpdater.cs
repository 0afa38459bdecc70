// Part of the stand-in for the Input System package, written for this project: brings the enabled
// actions up to date once a frame: at the first query of the frame outside FixedUpdate, or after
// Update at the latest. Enabled actions are forgotten when the host resets the engine.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    internal static class InputActionUpdater
    {
        private static readonly List<InputAction> s_Enabled = new List<InputAction>();
        private static int s_LastFrame = -1;

        static InputActionUpdater()
        {
            Engine.OnUpdate += SyncIfNeeded;
            Engine.OnReset += () =>
            {
                s_Enabled.Clear();
                s_LastFrame = -1;
            };
        }

        internal static void Register(InputAction action)
        {
            if (!s_Enabled.Contains(action)) s_Enabled.Add(action);
        }

        internal static void Unregister(InputAction action) { s_Enabled.Remove(action); }

        internal static void SyncIfNeeded()
        {
            if (Time.inFixedTimeStep || s_LastFrame == Time.frameCount) return;
            s_LastFrame = Time.frameCount;
            foreach (InputAction action in s_Enabled.ToArray()) action.Process(s_LastFrame);
        }
    }
}
