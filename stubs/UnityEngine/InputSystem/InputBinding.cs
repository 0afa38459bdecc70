// Stand-in for UnityEngine.InputSystem.InputBinding (Input System package), written for this
// project: a control path bound to an action, or a composite and its parts.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        public const char Separator = ';';

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath { get { return overridePath ?? path; } }

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            id = Guid.Empty;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        /// <summary>True when every field set in this mask equals the binding's (groups: one of them).</summary>
        public bool Matches(InputBinding binding)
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
            return (string.IsNullOrEmpty(action) ? "" : action + ":") + effectivePath;
        }
    }
}
