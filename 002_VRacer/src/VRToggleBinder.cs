/*
 * Two-way link between a bool PropertyController and the VRFillToggleButton under a GameObject.
 * Toggle changes write the property, property changes set the toggle, and OnDestroy drops the
 * property subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRToggleBinder : MonoBehaviour
{
    private PropertyController<bool> _prop;
    private VRFillToggleButton _toggle;

    public static void Bind(GameObject go, PropertyController<bool> prop, string label = null)
    {
        var tb = go.GetComponentInChildren<VRFillToggleButton>();
        if (tb != null)
            go.AddComponent<VRToggleBinder>().Bind(prop, label);
        else
            Debug.LogError("Binding error on " + go.name);
    }

    public void Bind(PropertyController<bool> prop, string label = null)
    {
        _toggle = GetComponentInChildren<VRFillToggleButton>();
        // Turned into a standalone checkbox: it can be unselected and belongs to no group.
        _toggle.mayBeUnselected = true;
        _toggle.group = -1;
        _toggle.Selected = prop.Value;
        _toggle.onToggleChanged.AddListener(x => { prop.Value = x; });
        _prop = prop;
        _prop.OnValueChanged += OnValueChanged;
        if (label != null)
        {
            // The label replaces the text of the first Text found under this object.
            var tx = GetComponentInChildren<Text>();
            if (tx)
                tx.text = label;
        }
    }

    private void OnValueChanged(bool b)
    {
        _toggle.Selected = b;
    }

    void OnDestroy()
    {
        _prop.OnValueChanged -= OnValueChanged;
    }
}
