using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Meltetor.UI
{
    // Automatically update a TextMesh or a Text value based on the value of a slider
    public class SliderValueLabel : MonoBehaviour
    {
        public enum DisplayType
        {
            Default,
            OneDecimal,
            Normalized100,
        }

        public DisplayType display;

        TextMeshProUGUI _tm;
        Text _text;
        Slider _slider;

        void Start()
        {
            // Mandatory, use attached components
            _slider = GetComponentInParent<Slider>();
            _tm = GetComponent<TextMeshProUGUI>();
            _text = GetComponent<Text>();

            // Update the value at start, then register the event
            Refresh(_slider.value);
            _slider.onValueChanged.AddListener(Refresh);
        }

        void Refresh(float x)
        {
            float v = x;

            switch (display)
            {
                case DisplayType.Default:
                    // Some specific treatment (see inspector definitions)
                    if (_slider.minValue >= 0 && _slider.maxValue == 1)
                    {
                        v = Mathf.RoundToInt(v * 100.0f);
                    }
                    else
                    {
                        v = Mathf.RoundToInt(v);
                    }
                    break;
                case DisplayType.OneDecimal:
                    // Keep a single decimal
                    v = Mathf.RoundToInt(v * 10.0f) / 10.0f;
                    break;
                case DisplayType.Normalized100:
                    // Ratio between 0 and 100
                    v = Mathf.RoundToInt(100.0f * (x - _slider.minValue) / (_slider.maxValue - _slider.minValue));
                    break;
            }

            // Assign the value to the selected UI component
            if (_tm)
            {
                _tm.text = v.ToString();
            }
            else
            {
                _text.text = v.ToString();
            }
        }
    }
}
