// Stand-in for UnityEngine.Input and KeyCode (Unity engine), written for this project: the
// legacy input manager's keys, mouse buttons, named buttons and axes, and the text typed in a
// frame, fed by the host's input device (EngineHost).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11
    }

    public static class Input
    {
        private class State
        {
            public bool held;
            public int downFrame = -1;
            public int upFrame = -1;
        }

        private static readonly Dictionary<string, State> s_Buttons = new Dictionary<string, State>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly List<(string name, bool down)> s_Queue = new List<(string, bool)>();

        private static string s_Typed = "";

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>The text typed this frame ('\b' a backspace, '\n' the return key).</summary>
        public static string inputString { get; private set; } = "";

        internal static void Type(string text) { s_Typed += text; }
        internal static Vector2 mouseScrollDelta { get; set; }

        internal static void Reset()
        {
            s_Buttons.Clear();
            s_Axes.Clear();
            s_Queue.Clear();
            s_Typed = inputString = "";
            mousePosition = Vector3.zero;
        }

        private static string KeyName(KeyCode key) { return "key:" + key; }

        internal static void Queue(string name, bool down) { s_Queue.Add((name, down)); }

        internal static void QueueKey(KeyCode key, bool down) { Queue(KeyName(key), down); }

        internal static void SetAxis(string name, float value) { s_Axes[name] = value; }

        /// <summary>Applies the queued presses and releases, one change of each control a frame.</summary>
        internal static void BeginFrame()
        {
            inputString = s_Typed;
            s_Typed = "";
            HashSet<string> changed = new HashSet<string>();
            foreach (var e in s_Queue.ToList())
            {
                if (!changed.Add(e.name)) continue;
                s_Queue.Remove(e);
                State s;
                if (!s_Buttons.TryGetValue(e.name, out s)) s_Buttons[e.name] = s = new State();
                if (e.down == s.held) continue;
                s.held = e.down;
                if (e.down) s.downFrame = Time.frameCount;
                else s.upFrame = Time.frameCount;
            }
        }

        private static State Get(string name)
        {
            State s;
            return s_Buttons.TryGetValue(name, out s) ? s : null;
        }

        private static bool Held(string name) { State s = Get(name); return s != null && s.held; }
        private static bool Down(string name) { State s = Get(name); return s != null && s.downFrame == Time.frameCount; }
        private static bool Up(string name) { State s = Get(name); return s != null && s.upFrame == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return Held(KeyName(key)); }
        public static bool GetKeyDown(KeyCode key) { return Down(KeyName(key)); }
        public static bool GetKeyUp(KeyCode key) { return Up(KeyName(key)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// A button name the input manager does not define gives false here, while Unity throws an
        /// ArgumentException.
        /// </summary>
        public static bool GetButton(string buttonName) { return Held(buttonName); }
        internal static bool GetButtonDown(string buttonName) { return Down(buttonName); }

        /// <summary>
        /// An axis name that is not defined gives 0 here, while Unity throws an ArgumentException;
        /// the value is returned exactly as set, with none of the smoothing Unity applies to
        /// key-driven axes.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }
    }
}
