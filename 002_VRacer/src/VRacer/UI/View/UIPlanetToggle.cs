/*
 * Binds one toggle to a shared PropertyController. Switching the toggle on writes this item's id
 * into the property, and any change of the property leaves the toggle on only when the new value
 * equals that id. Init wires both directions, and Dispose removes the property handler before
 * destroying the object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIPlanetToggle : MonoBehaviour
    {
        public TextMeshProUGUI label;

        string          _id;
        PropertyController   _prop;
        Toggle          _toggle;

        public void Init(PropertyController prop, string id)
        {
            _id     = id;
            _prop   = prop;

            // get components in children for assignment
            _toggle = GetComponentInChildren<Toggle>();
            _toggle.group = GetComponentInParent<ToggleGroup>();
            _toggle.isOn = false;
            // Only the switch to on writes, so when the group turns this toggle off the property
            // is left alone.
            _toggle.onValueChanged.AddListener((x) => { if (x) _prop.Value = _id; });

            _prop.OnValueChanged += OnValueChanged;

            label.text = id;
        }

        void OnValueChanged(object o)
        {
            // A value that is not a string casts to null, so the toggle goes off.
            _toggle.isOn = o as string == _id;
        }

        public void Dispose()
        {
            _prop.OnValueChanged -= OnValueChanged;
            // unParent object from parent toggle group before destruction 
            // to prevent firing deactivation of other toggles
            transform.SetParent(null);
            Destroy(gameObject);
        }
    }
}
