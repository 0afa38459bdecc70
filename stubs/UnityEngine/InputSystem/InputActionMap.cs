// Stand-in for UnityEngine.InputSystem.InputActionMap (Input System package), written for this
// project: a named set of actions enabled and disabled together.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();
        private InputBinding? m_BindingMask;
        private ReadOnlyArray<InputDevice>? m_Devices;

        public event Action<InputAction.CallbackContext> actionTriggered;

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; private set; }

        public Guid id { get; internal set; }

        public InputActionAsset asset { get; internal set; }

        public ReadOnlyArray<InputAction> actions { get { return new ReadOnlyArray<InputAction>(m_Actions.ToArray()); } }

        public bool enabled
        {
            get
            {
                foreach (InputAction a in m_Actions)
                {
                    if (a.enabled) return true;
                }
                return false;
            }
        }

        public InputBinding? bindingMask
        {
            get { return m_BindingMask; }
            set { m_BindingMask = value; }
        }

        public ReadOnlyArray<InputDevice>? devices
        {
            get { return m_Devices ?? (asset != null ? asset.devices : null); }
            set { m_Devices = value; }
        }

        public ReadOnlyArray<InputControlScheme> controlSchemes
        {
            get { return asset != null ? asset.controlSchemes : new ReadOnlyArray<InputControlScheme>(new InputControlScheme[0]); }
        }

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                List<InputBinding> all = new List<InputBinding>();
                foreach (InputAction a in m_Actions) all.AddRange(a.BindingList);
                return all;
            }
        }

        /// <summary>The map's binding mask, else the asset's.</summary>
        internal InputBinding? EffectiveBindingMask
        {
            get { return m_BindingMask ?? (asset != null ? asset.bindingMask : null); }
        }

        public InputAction this[string actionNameOrId]
        {
            get { return FindAction(actionNameOrId, true); }
        }

        /// <summary>Adds an action with an optional first binding.</summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            InputAction action = new InputAction(name, type, null, interactions, processors, expectedControlType);
            if (!string.IsNullOrEmpty(binding)) action.BindingList.Add(new InputBinding(binding, name, groups, processors, interactions));
            AddAction(action);
            return action;
        }

        internal void AddAction(InputAction action)
        {
            action.actionMap = this;
            m_Actions.Add(action);
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException("actionNameOrId");
            string key = actionNameOrId.Trim();
            if (key.StartsWith("{") && key.EndsWith("}")) key = key.Substring(1, key.Length - 2);
            foreach (InputAction a in m_Actions)
            {
                if (string.Equals(a.name, key, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == key) return a;
            }
            if (throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", "actionNameOrId");
            return null;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            int index = 0;
            foreach (InputAction a in m_Actions)
            {
                foreach (InputBinding b in a.BindingList)
                {
                    if (mask.Matches(b))
                    {
                        action = a;
                        return index;
                    }
                    index++;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) { return action != null && action.actionMap == this; }

        public void Enable()
        {
            foreach (InputAction a in m_Actions) a.Enable();
        }

        public void Disable()
        {
            foreach (InputAction a in m_Actions) a.Disable();
        }

        public void Dispose() { Disable(); }

        internal void RaiseActionTriggered(InputAction.CallbackContext context)
        {
            if (actionTriggered != null) actionTriggered(context);
        }

        public IEnumerator<InputAction> GetEnumerator() { return m_Actions.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override string ToString()
        {
            return asset != null ? asset.name + ":" + name : name;
        }
    }
}
