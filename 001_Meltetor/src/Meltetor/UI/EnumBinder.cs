/*
 * Binds a PropertyController<int> to a stepper with previous and next buttons, a text label and an
 * optional row of graduation marks. It has two modes. In value-list mode, built from an int[], the
 * property holds one of those actual values. In index mode, built from a range or strings, the
 * property holds an index into the label array. Either instance Bind runs BaseSetup, builds the
 * labels, then CommonSetup, which wires the buttons, paints the current value and subscribes to
 * property changes; OnDestroy removes that subscription.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class EnumBinder : UIBinder
    {
        private PropertyController<int> _prop;

        private Slider _slider;
        private TextMeshProUGUI _label;
        private TextMeshProUGUI _labelTemplate;
        private string _labelText;
        private Color _idle, _highLighted;
        private Transform _graduationContainer;

        [SerializeField]
        string[] _values = null;
        private int[] _intValues = null;

        public static new EnumBinder Bind(GameObject go, TextMeshProUGUI labelTemplate, TextMeshProUGUI valueLabel, Transform graduationContainer, PropertyController<int> prop, int[] values)
        {
            var me = go.AddComponent<EnumBinder>();
            me.Bind(labelTemplate, valueLabel, graduationContainer, prop, values);
            return me;
        }

        public static new EnumBinder Bind(GameObject go, TextMeshProUGUI labelTemplate, TextMeshProUGUI valueLabel, Transform graduationContainer, PropertyController<int> prop, Vector2Int range, string[] values)
        {
            var me = go.AddComponent<EnumBinder>();
            me.Bind(labelTemplate, valueLabel, graduationContainer, prop, range, values);
            return me;
        }

        public void Bind(TextMeshProUGUI labelTemplate, TextMeshProUGUI valueLabel, Transform graduationContainer, PropertyController<int> prop, int[] values)
        {
            BaseSetup(labelTemplate, valueLabel, graduationContainer, prop);
            _intValues = values;

            // Labels are the numbers themselves, e.g. values {10, 20, 40} give "10", "20", "40".
            _values = new string[_intValues.Length];
            for (int i = 0; i < _intValues.Length; i++)
            {
                _values[i] = _intValues[i].ToString();
            }
            CommonSetup(graduationContainer);
        }

        public void Bind(TextMeshProUGUI labelTemplate, TextMeshProUGUI valueLabel, Transform graduationContainer, PropertyController<int> prop, Vector2Int range, string[] values)
        {
            BaseSetup(labelTemplate, valueLabel, graduationContainer, prop);
            _values = values;

            // Without strings, labels come from the inclusive range: range (3, 5) gives "3", "4",
            // "5", while the property holds index 0 to 2.
            if (_values == null)
            {
                _values = new string[range.y - range.x + 1];
                for (int i = range.x; i <= range.y; i++)
                {
                    _values[i - range.x] = i.ToString();
                }
            }
            CommonSetup(graduationContainer);
        }

        private void BaseSetup(TextMeshProUGUI labelTemplate, TextMeshProUGUI valueLabel, Transform graduationContainer, PropertyController<int> prop)
        {
            _prop = prop;
            _label = valueLabel;
            // The label's authored text is kept as a pattern; OnValueChanged rebuilds the text
            // from it each time, replacing "$" with the template's text and "*" with the value.
            _labelText = _label.text;
            _labelTemplate = labelTemplate;
            _labelTemplate.enabled = false;
        }

        private void CommonSetup(Transform graduationContainer)
        {
            _graduationContainer = graduationContainer;
            if (graduationContainer != null)
            {
                // Child 0 and child 1 supply the idle and highlighted colours, and child 0 is
                // cloned once per value past the second, so five values add three clones to a
                // two-child container.
                _idle = graduationContainer.GetChild(0).GetComponent<Graphic>().color;
                _highLighted = graduationContainer.GetChild(1).GetComponent<Graphic>().color;
                for (int i = 2; i < _values.Length; i++)
                {
                    Instantiate(graduationContainer.GetChild(0), graduationContainer.transform);
                }
            }

            // Includes inactive buttons; the first found steps backward and the second forward, so
            // hierarchy order decides which is which.
            Button[] buttons = gameObject.GetComponentsInChildren<Button>(true);
            buttons[0].onClick.AddListener(() => Previous());
            buttons[1].onClick.AddListener(() => Next());

            // Painting once before subscribing shows the starting value even if it never changes.
            OnValueChanged(_prop.Value);
            _prop.OnValueChanged += OnValueChanged;
        }

        void Next()
        {
            // Finds the current value and moves to the next list entry, wrapping from last to
            // first; a value not in the list leaves the property unchanged.
            if (_intValues != null)
            {
                for (int i = 0; i < _intValues.Length; i++)
                {
                    if (_prop.Value == _intValues[i])
                    {
                        _prop.Value = _intValues[(i + 1) % _intValues.Length];
                        return;
                    }
                }
            }
            else
            {
                _prop.Value = (_prop.Value + 1) % _values.Length;
            }
        }

        void Previous()
        {
            if (_intValues != null)
            {
                for (int i = 0; i < _intValues.Length; i++)
                {
                    if (_prop.Value == _intValues[i])
                    {
                        // Adding the length before the modulo keeps the result non-negative: i = 0
                        // in a list of four gives index 3.
                        _prop.Value = _intValues[((i - 1) + _intValues.Length) % _intValues.Length];
                        return;
                    }
                }
            }
            else
            {
                _prop.Value = ((_prop.Value - 1) + _values.Length) % _values.Length;
            }
        }

        void OnValueChanged(int f)
        {
            if (_intValues == null)
            {
                // In index mode an out-of-range value would overrun _values, so the display is
                // left as it was.
                if (_prop.Value < 0 || _prop.Value >= _values.Length)
                    return;
            }

            var value = (_intValues != null) ? _prop.Value.ToString() : _values[_prop.Value];
            _label.text = _labelText.Replace("$", _labelTemplate.text).Replace("*", value);

            if (_graduationContainer)
            {
                int index = _prop.Value;

                // Value-list mode highlights the mark at the value's position in the list, not at
                // the value itself.
                if (_intValues != null)
                {
                    for (int i = 0; i < _intValues.Length; i++)
                    {
                        if (_prop.Value == _intValues[i])
                        {
                            index = i;
                        }
                    }
                }

                for (int i = 0; i < _values.Length; i++)
                {
                    _graduationContainer.GetChild(i).GetComponent<Graphic>().color = (i == index) ? _highLighted : _idle;
                }
            }
        }

        private void OnDestroy()
        {
            _prop.OnValueChanged -= OnValueChanged;
        }
    }
}
