/*
 * Two-way binding between a bool PropertyController and a child Toggle; the static overloads add
 * the component, optionally resolving the controller from a named field first.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class ToggleBinder : UIBinder
    {
        private PropertyController<bool> _prop;

        private Toggle _toggle;

        public static void Bind(GameObject go, PropertyController<bool> prop, string label = null)
        {
            if (go.GetComponentInChildren<Toggle>() != null)
            {
                go.AddComponent<ToggleBinder>().Bind(prop, label);
            }
            else
            {
                Debug.LogError("Binding error on " + go.name);
            }
        }

        public static void Bind(GameObject go, object o, string fieldName, string label = null)
        {
            PropertyController<bool> prop = (PropertyController<bool>)GetPropertyControllerFromField(o, fieldName);
            Bind(go, prop, label);
        }

        public void Bind(PropertyController<bool> prop, string label = null)
        {
            _toggle = GetComponentInChildren<Toggle>();
            // Removing any group keeps the toggle independent, since a ToggleGroup could switch it
            // off when another member turns on.
            _toggle.group = null;
            // Set before the listener so the initial state is not written back.
            _toggle.isOn = prop.Value;

            _toggle.onValueChanged.AddListener((x) =>
            {
                prop.Value = x;
            });

            _prop = prop;
            _prop.OnValueChanged += OnValueChanged;

            RefreshLocalization(label);
        }

        private void OnValueChanged(bool b)
        {
            _toggle.isOn = b;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the controller from calling into a destroyed toggle.
            _prop.OnValueChanged -= OnValueChanged;
        }
    }
}
