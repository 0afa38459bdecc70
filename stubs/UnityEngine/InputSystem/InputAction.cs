// Stand-in for UnityEngine.InputSystem.InputAction (Input System package), written for this
// project: an action whose bindings are read once a frame from the engine's legacy input state
// (see InputControlReader), before the first query of the frame or after Update at the latest. A
// Button action is started and performed when pressed past 0.5 and canceled on release; a Value
// action is started and performed when actuated, performed again on each change, canceled when back
// at zero; a PassThrough action is performed on each change. Composites "2DVector"/"Dpad" (parts
// up, down, left, right) and "1DAxis"/"Axis" (negative, positive) are combined; among several
// bindings the most actuated one wins. Interactions and processors are not applied.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed partial class InputAction
    {
        /// <summary>
        /// Fixed here, while the Input System takes its default from
        /// InputSettings.defaultButtonPressPoint, which is 0.5 unless changed.
        /// </summary>
        private const float PressPoint = 0.5f;

        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private bool m_Enabled;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private object m_Value;
        private float m_Magnitude;

        /// <summary>
        /// Only performed and canceled exist here; the Input System's InputAction also has a
        /// started event, so the Started phase set in Process is never announced.
        /// </summary>
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(string name, InputActionType type, string expectedControlType)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
        }

        internal string name { get; private set; }

        internal InputActionType type { get; private set; }

        internal Guid id { get; set; }

        internal string expectedControlType { get; set; }

        internal InputActionMap actionMap { get; set; }

        internal List<InputBinding> BindingList { get { return m_Bindings; } }

        internal void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            m_Value = null;
            m_Magnitude = 0f;
            InputActionUpdater.Register(this);
        }

        internal void Disable()
        {
            if (!m_Enabled) return;
            InputActionUpdater.Unregister(this);
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
            {
                m_Value = null;
                m_Magnitude = 0f;
                Raise(InputActionPhase.Canceled, canceled);
            }
            m_Enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_Value = null;
            m_Magnitude = 0f;
        }

        public override string ToString()
        {
            return actionMap != null ? actionMap.name + "/" + name : name;
        }

        /// <summary>Reads the bindings and raises the phase changes; once a frame, from InputActionUpdater.</summary>
        internal void Process(int frame)
        {
            if (!m_Enabled) return;
            float magnitude;
            object value = Evaluate(out magnitude);
            bool pressed = magnitude >= PressPoint;
            bool changed = !Equals(value, m_Value);

            switch (type)
            {
                case InputActionType.Button:
                    m_Value = value;
                    m_Magnitude = magnitude;
                    if (pressed && m_Phase == InputActionPhase.Waiting)
                    {
                        m_Phase = InputActionPhase.Started;
                        Raise(InputActionPhase.Performed, performed);
                    }
                    else if (!pressed && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed))
                    {
                        Raise(InputActionPhase.Canceled, canceled);
                        m_Phase = InputActionPhase.Waiting;
                    }
                    break;
                case InputActionType.PassThrough:
                    m_Value = value;
                    m_Magnitude = magnitude;
                    if (changed)
                    {
                        Raise(InputActionPhase.Performed, performed);
                    }
                    break;
                default:
                    bool actuated = magnitude > 0f;
                    m_Value = actuated ? value : null;
                    m_Magnitude = magnitude;
                    if (actuated && m_Phase == InputActionPhase.Waiting)
                    {
                        m_Phase = InputActionPhase.Started;
                        Raise(InputActionPhase.Performed, performed);
                    }
                    else if (actuated && changed)
                    {
                        Raise(InputActionPhase.Performed, performed);
                    }
                    else if (!actuated && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed))
                    {
                        Raise(InputActionPhase.Canceled, canceled);
                        m_Phase = InputActionPhase.Waiting;
                    }
                    break;
            }
        }

        private void Raise(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            m_Phase = newPhase;
            CallbackContext context = new CallbackContext(this, newPhase, m_Value, m_Magnitude);
            if (handlers != null)
            {
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    try
                    {
                        ((Action<CallbackContext>)d)(context);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private bool WantsVector2(string path)
        {
            string t = expectedControlType;
            if (!string.IsNullOrEmpty(t)) return t == "Vector2" || t == "Stick" || t == "Dpad";
            return InputControlReader.IsVector2Control(path);
        }

        /// <summary>The value of the most actuated binding (null when none is), and its magnitude.</summary>
        private object Evaluate(out float magnitude)
        {
            magnitude = 0f;
            object best = null;
            InputBinding? mask = actionMap != null ? actionMap.EffectiveBindingMask : null;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                object value;
                float m;
                if (b.isComposite)
                {
                    int end = i + 1;
                    while (end < m_Bindings.Count && m_Bindings[end].isPartOfComposite) end++;
                    value = EvaluateComposite(b.path, i + 1, end, mask, out m);
                }
                else
                {
                    if (mask != null && mask.Value.groups != null && !InputBinding.HasGroup(b.groups, mask.Value.groups)) continue;
                    if (WantsVector2(b.path))
                    {
                        Vector2 v = InputControlReader.ReadVector2(b.path);
                        value = v;
                        m = v.magnitude;
                    }
                    else
                    {
                        float f = InputControlReader.ReadFloat(b.path);
                        value = f;
                        m = Mathf.Abs(f);
                    }
                }
                if (value != null && (best == null || m > magnitude))
                {
                    best = value;
                    magnitude = m;
                }
            }
            return best;
        }

        private object EvaluateComposite(string composite, int start, int end, InputBinding? mask, out float magnitude)
        {
            Dictionary<string, float> parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = start; i < end; i++)
            {
                InputBinding part = m_Bindings[i];
                if (mask != null && mask.Value.groups != null && !InputBinding.HasGroup(part.groups, mask.Value.groups)) continue;
                float v = Mathf.Abs(InputControlReader.ReadFloat(part.path));
                float old;
                string key = part.name ?? "";
                parts[key] = parts.TryGetValue(key, out old) ? Mathf.Max(old, v) : v;
            }
            string kind = (composite ?? "").Split('(')[0].Trim();
            if (string.Equals(kind, "1DAxis", StringComparison.OrdinalIgnoreCase) || string.Equals(kind, "Axis", StringComparison.OrdinalIgnoreCase))
            {
                float axis = Part(parts, "positive") - Part(parts, "negative");
                magnitude = Mathf.Abs(axis);
                return axis;
            }
            Vector2 vector = new Vector2(Part(parts, "right") - Part(parts, "left"), Part(parts, "up") - Part(parts, "down"));
            if (vector.magnitude > 1f) vector = vector.normalized;
            magnitude = vector.magnitude;
            return vector;
        }

        private static float Part(Dictionary<string, float> parts, string name)
        {
            float v;
            return parts.TryGetValue(name, out v) ? v : 0f;
        }

        internal static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null) return default(TValue);
            if (value is TValue) return (TValue)value;
            if (value is float && (typeof(TValue) == typeof(double) || typeof(TValue) == typeof(int)))
                return (TValue)System.Convert.ChangeType(value, typeof(TValue));
            if (value is Vector2 && typeof(TValue) == typeof(Vector3))
                return (TValue)(object)(Vector3)(Vector2)value;
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + action + "' (its value is a '" + value.GetType().Name + "')");
        }
    }
}
