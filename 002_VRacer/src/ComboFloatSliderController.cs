/*
 * Steps a float property through a fixed list of allowed values, next to a slider that spans the
 * list's first to last entry. Bind wires the property to the slider and an optional drag-start
 * callback. Next and Previous then move the property one entry up or down the list, and SetValue
 * fires that same callback before each change.
 */
using System;
using System.Collections.Generic;
using Meltetor;
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;

public class ComboFloatSliderController : MonoBehaviour {
    private PropertyController<float> _tmpProp;
    private List<float> _values;
    private Action _onBeginDrag;

    /// <summary>
    /// The list is read as ascending and needs at least one entry: its first entry becomes the
    /// slider minimum and its last becomes the maximum.
    /// </summary>
    public void Bind(PropertyController<float> prop, List<float> values, string title = null, Action onBeginDrag = null) {
        _onBeginDrag = onBeginDrag;
        _tmpProp = prop;
        _values = values;

        Slider slider = GetComponentInChildren<Slider>();
        slider.minValue = values[0];
        slider.maxValue = values[^1];

        SliderBinder.Bind(gameObject, prop, title);
        if(_onBeginDrag != null) {
            slider.GetComponent<SliderEvents>().onBeginDrag.AddListener(() => _onBeginDrag());
        }
    }

    public void Next() {
        for (int i = 0; i < _values.Count; i++) {
            if (_values[i] == _tmpProp.Value) {
                // An exact match on the last entry leaves the value unchanged.
                if (i < _values.Count - 1) {
                    SetValue(_values[i + 1]);
                }

                return;
            }
        }
        // The current value is not in the list, so it snaps to the nearest greater entry; for
        // example, with the list 0.5, 1, 2 and the value 1.5, the result is 2.
        for (int i = 0; i < _values.Count; i++) {
            if (_values[i] > _tmpProp.Value) {
                SetValue(_values[i]);
                return;
            }
        }
    }

    public void Previous() {
        for (int i = 0; i < _values.Count; i++) {
            if (_values[i] == _tmpProp.Value) {
                if (i > 0) {
                    SetValue(_values[i - 1]);
                }

                return;
            }
        }
        // This mirrors Next: scanning from the end picks the nearest smaller entry.
        for (int i = _values.Count - 1; i >= 0; i--) {
            if (_values[i] < _tmpProp.Value) {
                SetValue(_values[i]);
                return;
            }
        }
    }

    private void SetValue(float v) {
        _onBeginDrag?.Invoke();
        _tmpProp.Value = v;
    }
}
