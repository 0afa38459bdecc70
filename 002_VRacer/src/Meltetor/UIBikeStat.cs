/*
 * Shows one stat as a text label and an image bar whose fill is the value's position between min
 * and max.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Meltetor
{
    public class UIBikeStat : JMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI label;
        [SerializeField]
        private Image bar;

        public void Init(float value, float min, float max, string text)
        {
            // For example, value 1.5 with min 1 and max 2 gives a fill of 0.5.
            bar.fillAmount = (value - min) / (max - min);
            label.text = text;
        }
    }
}
