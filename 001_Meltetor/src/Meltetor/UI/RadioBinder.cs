/*
 * Binds one Toggle to one int value of a shared property, so several binders on the same property
 * act as radio buttons. Turning the toggle on writes its value, and a property change turns each
 * toggle on only when the new value is its own.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class RadioBinder : UIBinder
    {
        private PropertyController<int> _prop;

        private Toggle _toggle;

        private int _value;

        public static void Bind(GameObject go, PropertyController<int> prop, int value, string label = null)
        {
            Toggle toggle = go.GetComponentInChildren<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = prop.Value == value;
                go.AddComponent<RadioBinder>().Bind(prop, value, label);
            }
            else
            {
                Debug.LogError("Binding error on " + go.name);
            }
        }

        public static void Bind(GameObject go, object o, string fieldName, int value, string label = null)
        {
            PropertyController<int> prop = (PropertyController<int>)GetPropertyControllerFromField(o, fieldName);
            Bind(go, prop, value, label);
        }

        public void Bind(PropertyController<int> prop, int value, string label = null)
        {
            _toggle = GetComponentInChildren<Toggle>();
            // Joining the parent ToggleGroup with switch-off disabled means clicking the selected
            // toggle cannot leave the group empty.
            _toggle.group = GetComponentInParent<ToggleGroup>();
            if (_toggle.group)
                _toggle.group.allowSwitchOff = false;
            // Set before the listener is added, so the initial state is not written back.
            _toggle.isOn = prop.Value == value;

            _toggle.onValueChanged.AddListener((x) =>
            {
                if (x)
                {
                    // _value is read when the event fires, so the assignment below still applies.
                    prop.Value = _value;
                }
                else
                {
                    // Without a group, the selected toggle is turned back on so the property keeps
                    // a selection.
                    if (prop.Value == _value && _toggle.group == null)
                    {
                        _toggle.isOn = true;
                    }
                }
            });

            _prop = prop;
            _value = value;

            _prop.OnValueChanged += OnValueChanged;

            RefreshLocalization(label);
        }

        private void OnValueChanged(int i)
        {
            _toggle.isOn = (i == _value);
        }

        private void OnDestroy()
        {
            _prop.OnValueChanged -= OnValueChanged;
        }
    }
}
