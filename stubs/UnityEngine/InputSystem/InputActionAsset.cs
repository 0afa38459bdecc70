// Stand-in for UnityEngine.InputSystem.InputActionAsset (Input System package), written for this
// project: action maps read from the JSON of an .inputactions file (FromJson): "name", "maps" with
// their "actions" (name, type, id, expectedControlType) and "bindings" (name, path, action, groups,
// isComposite, isPartOfComposite), and "controlSchemes".
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        private InputControlScheme[] m_ControlSchemes = new InputControlScheme[0];

        public ReadOnlyArray<InputControlScheme> controlSchemes { get { return new ReadOnlyArray<InputControlScheme>(m_ControlSchemes); } }

        public InputBinding? bindingMask { get; set; }

        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                List<InputBinding> all = new List<InputBinding>();
                foreach (InputActionMap m in m_Maps) all.AddRange(m.bindings);
                return all;
            }
        }

        public static InputActionAsset FromJson(string json)
        {
            if (json == null) throw new ArgumentNullException("json");
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        private void LoadFromJson(string json)
        {
            JObject root = JObject.Parse(json);
            m_Maps.Clear();
            name = (string)root["name"] ?? "";
            JArray maps = root["maps"] as JArray;
            if (maps != null)
            {
                foreach (JToken mapToken in maps)
                {
                    InputActionMap map = new InputActionMap((string)mapToken["name"]);
                    map.id = ParseId(mapToken["id"]);
                    map.asset = this;
                    JArray actions = mapToken["actions"] as JArray;
                    if (actions != null)
                    {
                        foreach (JToken a in actions)
                        {
                            InputActionType type;
                            if (!Enum.TryParse((string)a["type"] ?? "Value", true, out type)) type = InputActionType.Value;
                            string expected = (string)a["expectedControlType"] ?? (string)a["expectedControlLayout"];
                            // Only name, type, id and the expected control type are read from each
                            // action; the package's FromJson also reads its processors,
                            // interactions and initialStateCheck, which this stub ignores, as it
                            // does the processors and interactions of bindings.
                            InputAction action = new InputAction((string)a["name"], type, string.IsNullOrEmpty(expected) ? null : expected);
                            action.id = ParseId(a["id"]);
                            map.AddAction(action);
                        }
                    }
                    JArray bindingsToken = mapToken["bindings"] as JArray;
                    if (bindingsToken != null)
                    {
                        InputAction compositeAction = null;
                        foreach (JToken b in bindingsToken)
                        {
                            InputBinding binding = new InputBinding((string)b["path"], (string)b["action"], (string)b["groups"], (string)b["name"]);
                            binding.id = ParseId(b["id"]);
                            binding.isComposite = (bool?)b["isComposite"] ?? false;
                            binding.isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false;
                            // A composite part goes to the action of the last composite seen
                            // before it. A binding whose action name is not found in this map, or
                            // a part with no composite action before it, is dropped. The package
                            // instead keeps every binding in the map.
                            InputAction target = binding.isPartOfComposite ? compositeAction : map.FindAction(binding.action ?? "");
                            if (binding.isComposite) compositeAction = target;
                            if (target != null) target.BindingList.Add(binding);
                        }
                    }
                    m_Maps.Add(map);
                }
            }
            List<InputControlScheme> schemes = new List<InputControlScheme>();
            JArray schemesToken = root["controlSchemes"] as JArray;
            if (schemesToken != null)
            {
                // Each scheme is added empty: its name, binding group and device requirements are
                // not read, whereas the package's FromJson fills them in.
                foreach (JToken s in schemesToken) schemes.Add(new InputControlScheme());
            }
            m_ControlSchemes = schemes.ToArray();
        }

        private static Guid ParseId(JToken token)
        {
            Guid id;
            return token != null && Guid.TryParse((string)token, out id) ? id : Guid.NewGuid();
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null) throw new ArgumentNullException("nameOrId");
            string key = nameOrId.Trim();
            if (key.StartsWith("{") && key.EndsWith("}")) key = key.Substring(1, key.Length - 2);
            foreach (InputActionMap m in m_Maps)
            {
                if (string.Equals(m.name, key, StringComparison.OrdinalIgnoreCase) || m.id.ToString() == key) return m;
            }
            if (throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'", "nameOrId");
            return null;
        }

        /// <summary>Finds "Action", "Map/Action" or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException("actionNameOrId");
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                InputAction found = map != null ? map.FindAction(actionNameOrId.Substring(slash + 1)) : null;
                if (found != null) return found;
            }
            else
            {
                foreach (InputActionMap m in m_Maps)
                {
                    InputAction found = m.FindAction(actionNameOrId);
                    if (found != null) return found;
                }
            }
            if (throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", "actionNameOrId");
            return null;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            int offset = 0;
            foreach (InputActionMap m in m_Maps)
            {
                int i = m.FindBinding(mask, out action);
                if (i >= 0) return offset + i;
                foreach (InputBinding b in m.bindings) offset++;
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) { return action != null && action.actionMap != null && action.actionMap.asset == this; }

        public void Enable()
        {
            foreach (InputActionMap m in m_Maps) m.Enable();
        }

        public void Disable()
        {
            foreach (InputActionMap m in m_Maps) m.Disable();
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap m in m_Maps)
            {
                foreach (InputAction a in m.Actions) yield return a;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
