// Stand-in for UnityEngine.InputSystem.InputBinding (Input System package), written for this
// project: a control path bound to an action, or a composite and its parts.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        private const char Separator = ';';

        internal string name { get; set; }
        internal Guid id { get; set; }
        internal string path { get; set; }
        internal string groups { get; set; }
        internal string action { get; set; }
        internal bool isComposite { get; set; }
        internal bool isPartOfComposite { get; set; }

        /// <summary>
        /// The package's constructor also takes processors and interactions, with name last; this
        /// one has neither, so name is the fourth argument here.
        /// </summary>
        internal InputBinding(string path, string action, string groups, string name)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.name = name;
            id = Guid.Empty;
            isComposite = false;
            isPartOfComposite = false;
        }

        /// <summary>True when every field set in this mask equals the binding's (groups: one of them).</summary>
        internal bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (id != Guid.Empty && id != binding.id) return false;
            if (groups != null && !HasGroup(binding.groups, groups)) return false;
            return true;
        }

        internal static bool HasGroup(string bindingGroups, string maskGroups)
        {
            if (string.IsNullOrEmpty(bindingGroups)) return false;
            foreach (string m in maskGroups.Split(Separator))
            {
                foreach (string g in bindingGroups.Split(Separator))
                {
                    if (string.Equals(m.Trim(), g.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return (string.IsNullOrEmpty(action) ? "" : action + ":") + path;
        }
    }
}
