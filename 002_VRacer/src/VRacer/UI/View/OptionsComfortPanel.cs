/*
 * Binds two toggles as a radio pair, plus a slider, to the shared comfort settings, and switches a
 * localized tip as those settings change. Start binds and subscribes and OnDestroy unsubscribes.
 * The slider is shown only in HighHeneral, and ComfortWarning picks tip variant 0, 1 or 2.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VRacer;
using VRacer.UI;

namespace VRacer.UI.View
{
    public class OptionsComfortPanel : MonoBehaviour
    {
        public Toggle t0;
        public Toggle t1;
        public Meltetor.UI.LocalizedText tip;
        private LocalSettings _settings;
        public GameObject slider;
        /// <summary>
        /// Starts at -1, which no computed index matches, so the first check always sets the tip.
        /// </summary>
        private int _index = -1;
        public string comfortMessage;


        void Start()
        {
            _settings = LocalSettingsManager.Instance.Settings;
            Meltetor.UI.RadioBinder.Bind(this.t0.gameObject, _settings.comfort, (int)Comfort.Heneral);
            Meltetor.UI.RadioBinder.Bind(this.t1.gameObject, _settings.comfort, (int)Comfort.HighHeneral);
            Meltetor.UI.SliderBinder.Bind(this.slider.gameObject, _settings.comfortLeaning);
            _settings.comfortLeaning.OnValueChanged += ComfortWarning;
            _settings.comfort.OnValueChanged += ShowComfortSlider;
            // Applied once directly so the slider visibility and tip match the stored value before
            // any change event.
            ShowComfortSlider(_settings.comfort.Value);
                   
        }

        void OnDestroy()
        {
            if (_settings != null)
            {
                _settings.comfortLeaning.OnValueChanged -= ComfortWarning;
                _settings.comfort.OnValueChanged -= ShowComfortSlider;
            }
        }

        private void ShowComfortSlider(int v)
        {
            this.slider.SetActive(v == (int)Comfort.HighHeneral);
            ComfortWarning();
        }

        void ComfortWarning(float value = 0)
        {
            var i = 0;
            if(_settings.comfort.Value == (int)Comfort.HighHeneral)
            {
                // For example, a leaning of 0.5 gives 1 and 0.7 gives 2; other comfort modes give
                // 0.
                i = _settings.comfortLeaning.Value < 0.7f ? 1 : 2;
            }

            if (i != _index)
            {
                tip.key = comfortMessage.Replace("*", i.ToString());
                tip.Process();
                _index = i;
            }
        }



    }
}
