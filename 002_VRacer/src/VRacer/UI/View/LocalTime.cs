/*
 * Shows the device's local time in short format on the attached TextMeshPro label, rewriting the
 * text only when the minute changes. _minute starts at -1, so the first Update always writes the
 * time.
 */
using System;
using TMPro;
using UnityEngine;

namespace VRacer.UI.View
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalTime : MonoBehaviour
    {
        TextMeshProUGUI _label;
        private string _cached;
        private int _minute = -1;

        private void Awake()
        {
            _label = GetComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            if (_minute != DateTime.Now.Minute)
            {
                _label.text = DateTime.Now.ToShortTimeString();
                _minute = DateTime.Now.Minute;
            }
        }
    }
}
