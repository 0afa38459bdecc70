// Part of the stand-in for the Input System package, written for this project: reads a binding's
// control path from the engine's legacy input state, which the host feeds (EngineHost.TapKey,
// SetButton, SetAxis):
//   "<Keyboard>/a", "<Keyboard>/space", ...  -> the key (Input.GetKey);
//   "<Mouse>/leftButton" (right, middle)     -> the mouse button; "<Mouse>/position", "/scroll";
//   any other path P, e.g. "<Gamepad>/buttonSouth" or "<Gamepad>/leftTrigger"
//                                            -> the named axis P, or 1 while the named button P is held;
//   a two-axis control P, e.g. "<Gamepad>/leftStick" -> the named axes "P/x" and "P/y".
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    internal static class InputControlReader
    {
        private static readonly Dictionary<string, KeyCode> s_KeyNames = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            { "enter", KeyCode.Return },
            { "leftCtrl", KeyCode.LeftControl },
            { "rightCtrl", KeyCode.RightControl },
            { "numpadEnter", KeyCode.KeypadEnter },
            { "numpadPlus", KeyCode.KeypadPlus },
            { "numpadMinus", KeyCode.KeypadMinus },
            { "numpadMultiply", KeyCode.KeypadMultiply },
            { "numpadDivide", KeyCode.KeypadDivide },
            { "numpadPeriod", KeyCode.KeypadPeriod },
            { "numpadEquals", KeyCode.KeypadEquals }
        };

        private static readonly string[] s_Vector2Controls = { "stick", "dpad", "position", "delta", "scroll", "2daxis", "thumbstick" };

        /// <summary>Whether the control at the path gives a Vector2 (sticks, d-pads, pointer position).</summary>
        internal static bool IsVector2Control(string path)
        {
            string control = Control(path).ToLowerInvariant();
            foreach (string s in s_Vector2Controls)
            {
                if (control.EndsWith(s)) return true;
            }
            return false;
        }

        internal static float ReadFloat(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0f;
            string device = Device(path);
            string control = Control(path);
            if (string.Equals(device, "Keyboard", StringComparison.OrdinalIgnoreCase))
            {
                KeyCode key = ToKeyCode(control);
                return key != KeyCode.None && Input.GetKey(key) ? 1f : 0f;
            }
            if (string.Equals(device, "Mouse", StringComparison.OrdinalIgnoreCase) || string.Equals(device, "Pointer", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(control, "leftButton", StringComparison.OrdinalIgnoreCase) || string.Equals(control, "press", StringComparison.OrdinalIgnoreCase)) return Input.GetMouseButton(0) ? 1f : 0f;
                if (string.Equals(control, "rightButton", StringComparison.OrdinalIgnoreCase)) return Input.GetMouseButton(1) ? 1f : 0f;
                if (string.Equals(control, "middleButton", StringComparison.OrdinalIgnoreCase)) return Input.GetMouseButton(2) ? 1f : 0f;
            }
            float axis = Input.GetAxis(path);
            if (Mathf.Abs(axis) > 0f) return axis;
            return Input.GetButton(path) ? 1f : 0f;
        }

        internal static Vector2 ReadVector2(string path)
        {
            if (string.IsNullOrEmpty(path)) return Vector2.zero;
            string device = Device(path);
            string control = Control(path);
            if (string.Equals(device, "Mouse", StringComparison.OrdinalIgnoreCase) || string.Equals(device, "Pointer", StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(control, "position", StringComparison.OrdinalIgnoreCase)) return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                if (string.Equals(control, "scroll", StringComparison.OrdinalIgnoreCase)) return Input.mouseScrollDelta;
            }
            return new Vector2(Input.GetAxis(path + "/x"), Input.GetAxis(path + "/y"));
        }

        /// <summary>The device layout of a path: "Gamepad" for "&lt;Gamepad&gt;/leftStick" or "/Gamepad/leftStick".</summary>
        private static string Device(string path)
        {
            string p = path.TrimStart('/');
            if (p.StartsWith("<"))
            {
                int end = p.IndexOf('>');
                return end > 0 ? p.Substring(1, end - 1) : p;
            }
            int slash = p.IndexOf('/');
            return slash > 0 ? p.Substring(0, slash) : p;
        }

        /// <summary>The control part of a path: "leftStick" for "&lt;Gamepad&gt;/leftStick".</summary>
        private static string Control(string path)
        {
            string p = path.TrimStart('/');
            int end = p.StartsWith("<") ? p.IndexOf('>') : -1;
            int slash = p.IndexOf('/', Math.Max(end, 0));
            return slash >= 0 ? p.Substring(slash + 1) : p;
        }

        private static KeyCode ToKeyCode(string control)
        {
            KeyCode key;
            if (s_KeyNames.TryGetValue(control, out key)) return key;
            if (control.Length == 1 && char.IsDigit(control[0])) return KeyCode.Alpha0 + (control[0] - '0');
            if (control.StartsWith("numpad", StringComparison.OrdinalIgnoreCase) && control.Length == 7 && char.IsDigit(control[6])) return KeyCode.Keypad0 + (control[6] - '0');
            return Enum.TryParse(control, true, out key) ? key : KeyCode.None;
        }
    }
}
