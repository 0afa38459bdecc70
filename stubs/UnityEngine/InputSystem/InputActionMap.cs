// Stand-in for UnityEngine.InputSystem.InputActionMap (Input System package), written for this
// project: a named set of actions enabled and disabled together.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        internal string name { get; private set; }

        internal Guid id { get; set; }

        internal InputActionAsset asset { get; set; }

        /// <summary>
        /// Bindings come grouped by action, in action order, and only those attached to an action,
        /// so FindBinding indexes follow that order; in the package a map's bindings keep their
        /// JSON order.
        /// </summary>
        internal IEnumerable<InputBinding> bindings
        {
            get
            {
                List<InputBinding> all = new List<InputBinding>();
                foreach (InputAction a in m_Actions) all.AddRange(a.BindingList);
                return all;
            }
        }

        /// <summary>The asset's binding mask.</summary>
        internal InputBinding? EffectiveBindingMask
        {
            get { return asset != null ? asset.bindingMask : null; }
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

        internal int FindBinding(InputBinding mask, out InputAction action)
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

        internal void Enable()
        {
            foreach (InputAction a in m_Actions) a.Enable();
        }

        internal void Disable()
        {
            foreach (InputAction a in m_Actions) a.Disable();
        }

        internal List<InputAction> Actions { get { return m_Actions; } }

        public override string ToString()
        {
            return asset != null ? asset.name + ":" + name : name;
        }
    }
}
