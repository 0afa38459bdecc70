using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binds a toggle button to one value of an int property: the buttons bound to one property form
/// a radio group, the selected one is the property's value.
/// </summary>
public class VRRadioBinder : MonoBehaviour
{
    private PropertyController<int> _prop;
    private VRFillToggleButton _toggle;
    private int _value;

    public static void Bind(GameObject go, PropertyController<int> prop, int value, string label = null)
    {
        var tb = go.GetComponentInChildren<VRFillToggleButton>();
        if (tb != null)
            go.AddComponent<VRRadioBinder>().Bind(prop, value, label);
        else
            Debug.LogError("Binding error on " + go.name);
    }

    public void Bind(PropertyController<int> prop, int value, string label = null)
    {
        _toggle = GetComponentInChildren<VRFillToggleButton>();
        _value = value;
        _toggle.mayBeUnselected = false;
        _toggle.group = prop.GetHashCode() & int.MaxValue;
        _toggle.Selected = prop.Value == value;
        _toggle.onToggleChanged.AddListener(x => { if (x) prop.Value = _value; });
        _prop = prop;
        _prop.OnValueChanged += OnValueChanged;
        if (label != null)
        {
            var tx = GetComponentInChildren<Text>();
            if (tx)
                tx.text = label;
        }
    }

    private void OnValueChanged(int v)
    {
        _toggle.Selected = v == _value;
    }

    void OnDestroy()
    {
        if (_prop != null)
            _prop.OnValueChanged -= OnValueChanged;
    }
}
