/*
 * Two-way binding between a float PropertyController and a child Slider: slider moves write the
 * property, and property changes move the slider. Binding by field name looks the controller up by
 * reflection.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class SliderBinder : UIBinder
    {
        private PropertyController<float> _prop;

        private Slider _slider;

        public static void Bind(GameObject go, PropertyController<float> prop, string label = null)
        {
            if (go.GetComponentInChildren<Slider>() != null)
            {
                go.AddComponent<SliderBinder>().Bind(prop, label);
            }
            else
            {
                Debug.LogError("Binding error on " + go.name);
            }
        }

        public static void Bind(GameObject go, object o, string fieldName, string label = null)
        {
            PropertyController<float> prop = (PropertyController<float>)GetPropertyControllerFromField(o, fieldName);
            Bind(go, prop, label);
        }

        public void Bind(PropertyController<float> prop, string label = null)
        {
            _slider = GetComponentInChildren<Slider>();
            // Set before the listener is added, so the initial value is not written back.
            _slider.value = prop.Value;

            _slider.onValueChanged.AddListener((x) =>
            {
                // Reads the _prop field at call time, which is assigned just after this listener
                // is added.
                _prop.Value = x;
            });

            _prop = prop;
            _prop.OnValueChanged += OnValueChanged;

            RefreshLocalization(label);
        }

        private void OnValueChanged(float f)
        {
            _slider.value = f;
        }

        private void OnDestroy()
        {
            _prop.OnValueChanged -= OnValueChanged;
        }
    }
}
