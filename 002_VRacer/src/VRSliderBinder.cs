using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a slider and a float property in sync both ways, writes the label as given (already
/// localized) and unhooks from the property when destroyed.
/// </summary>
public class VRSliderBinder : MonoBehaviour
{
    private PropertyController<float> _prop;
    private Slider _slider;

    public static void Bind(GameObject go, PropertyController<float> prop, string label = null)
    {
        var slider = go.GetComponentInChildren<Slider>();
        if (slider != null)
            go.AddComponent<VRSliderBinder>().Bind(prop, label);
        else
            Debug.LogError("Binding error on " + go.name);
    }

    public void Bind(PropertyController<float> prop, string label = null)
    {
        _slider = GetComponentInChildren<Slider>();
        _slider.value = prop.Value;
        // Setting the property re-fires OnValueChanged back into the slider; the same value is
        // written, so the echo stops there.
        _slider.onValueChanged.AddListener(x => { prop.Value = x; });
        _prop = prop;
        _prop.OnValueChanged += OnValueChanged;
        if (label != null)
        {
            var tx = GetComponentInChildren<Text>();
            if (tx)
                tx.text = label;
            var tmp = GetComponentInChildren<TMP_Text>();
            if (tmp)
                tmp.text = label;
        }
    }

    private void OnValueChanged(float f)
    {
        _slider.value = f;
    }

    void OnDestroy()
    {
        if (_prop != null)
            _prop.OnValueChanged -= OnValueChanged;
    }
}
