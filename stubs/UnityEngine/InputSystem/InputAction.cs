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
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed partial class InputAction
    {
        private const float PressPoint = 0.5f;

        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private bool m_Enabled;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private object m_Value;
        private float m_Magnitude;
        private bool m_Pressed;
        private int m_PressedFrame = -1;
        private int m_ReleasedFrame = -1;
        private int m_PerformedFrame = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (!string.IsNullOrEmpty(binding)) m_Bindings.Add(new InputBinding(binding, name, null, processors, interactions));
        }

        public string name { get; private set; }

        public InputActionType type { get; private set; }

        public Guid id { get; internal set; }

        public string expectedControlType { get; set; }

        public InputActionMap actionMap { get; internal set; }

        public ReadOnlyArray<InputBinding> bindings { get { return new ReadOnlyArray<InputBinding>(m_Bindings.ToArray()); } }

        public bool enabled { get { return m_Enabled; } }

        public InputActionPhase phase
        {
            get { InputActionUpdater.SyncIfNeeded(); return m_Phase; }
        }

        public bool triggered { get { return WasPerformedThisFrame(); } }

        internal List<InputBinding> BindingList { get { return m_Bindings; } }

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            m_Value = null;
            m_Magnitude = 0f;
            m_Pressed = false;
            InputActionUpdater.Register(this);
        }

        public void Disable()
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
            m_Pressed = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            InputActionUpdater.SyncIfNeeded();
            return Convert<TValue>(m_Value, this);
        }

        public object ReadValueAsObject()
        {
            InputActionUpdater.SyncIfNeeded();
            return m_Value;
        }

        public bool IsPressed()
        {
            InputActionUpdater.SyncIfNeeded();
            return m_Pressed;
        }

        public bool WasPressedThisFrame()
        {
            InputActionUpdater.SyncIfNeeded();
            return m_PressedFrame == Time.frameCount;
        }

        public bool WasReleasedThisFrame()
        {
            InputActionUpdater.SyncIfNeeded();
            return m_ReleasedFrame == Time.frameCount;
        }

        public bool WasPerformedThisFrame()
        {
            InputActionUpdater.SyncIfNeeded();
            return m_PerformedFrame == Time.frameCount;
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
            if (pressed && !m_Pressed) m_PressedFrame = frame;
            if (!pressed && m_Pressed) m_ReleasedFrame = frame;
            m_Pressed = pressed;
            bool changed = !Equals(value, m_Value);

            switch (type)
            {
                case InputActionType.Button:
                    m_Value = value;
                    m_Magnitude = magnitude;
                    if (pressed && m_Phase == InputActionPhase.Waiting)
                    {
                        Raise(InputActionPhase.Started, started);
                        Raise(InputActionPhase.Performed, performed);
                        m_PerformedFrame = frame;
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
                        m_PerformedFrame = frame;
                    }
                    break;
                default:
                    bool actuated = magnitude > 0f;
                    m_Value = actuated ? value : null;
                    m_Magnitude = magnitude;
                    if (actuated && m_Phase == InputActionPhase.Waiting)
                    {
                        Raise(InputActionPhase.Started, started);
                        Raise(InputActionPhase.Performed, performed);
                        m_PerformedFrame = frame;
                    }
                    else if (actuated && changed)
                    {
                        Raise(InputActionPhase.Performed, performed);
                        m_PerformedFrame = frame;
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
            CallbackContext context = new CallbackContext(this, newPhase, m_Value, m_Magnitude, Time.realtimeSinceStartupAsDouble);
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
            if (actionMap != null) actionMap.RaiseActionTriggered(context);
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
                    value = EvaluateComposite(b.effectivePath, i + 1, end, mask, out m);
                }
                else
                {
                    if (mask != null && mask.Value.groups != null && !InputBinding.HasGroup(b.groups, mask.Value.groups)) continue;
                    if (WantsVector2(b.effectivePath))
                    {
                        Vector2 v = InputControlReader.ReadVector2(b.effectivePath);
                        value = v;
                        m = v.magnitude;
                    }
                    else
                    {
                        float f = InputControlReader.ReadFloat(b.effectivePath);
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
                float v = Mathf.Abs(InputControlReader.ReadFloat(part.effectivePath));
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
