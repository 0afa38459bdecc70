/*
 * Turns raw input into per-trigger values with press and release detection. Each Update, VRTrigger
 * reads a named axis, button or key and maps it to a value; its Value setter fires OnPress and
 * OnRelease when that value crosses 0.6. VrTriggerEvent groups triggers, updates them together,
 * sums their values and relays any of their presses as its own OnPress.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Meltetor.VR
{
    [Serializable]
    public class VRTrigger
    {
        public VRInput.Button mapping;
        public string displayName;
        public string axisName;
        public Type type;
        public KeyCode keyCode;
        public Hand hand;
        public PressedValue pressedValue;

        public float vMin, vMax;

        [SerializeField, JsonIgnore]
        private float _value;

        private const float _threshHold = .6f;
        bool _down, _up;

        float _pressTime;

        public float PressTime
        {
            get
            {
                return _pressTime;
            }
        }

        public event Action OnPress;
        public event Action OnRelease;

        [JsonIgnore]
        string AxisName
        {
            get
            {
                switch (hand)
                {
                    case Hand.Single: return axisName;
                    case Hand.Main: throw new Exception("Not Implemented");
                    default: throw new Exception("Not Implemented");
                }
            }
        }

        public enum Hand
        {
            Single,
            Main,
            Other
        }

        public enum PressedValue
        {
            One,
            Zero,
            MinusOne
        }

        public enum Type
        {
            Axis,
            Button,
        }

        public string DisplayName(int index)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return mapping.ToString();
            }
            string[] n = displayName.Split('|');
            // Names are separated by '|', and an index past the end takes the last name; for
            // example, "A|B" with index 5 gives "B".
            return n[Mathf.Min(index, n.Length - 1)];
        }

        public void Update()
        {
            // Cleared on every call, so GetDown and GetUp report a crossing only until the next
            // Update.
            _down = _up = false;
            float prev = _value;

            switch (type)
            {
                case Type.Axis:
                    {
                        float v = Input.GetAxis(AxisName);
                        if (vMin != vMax)
                        {
                            // Maps the clamped range onto 0 to 1; for example, vMin -1, vMax 1 and
                            // a raw 0 give 0.5. With vMin above vMax the mapping runs reversed,
                            // and equal bounds leave the raw value unchanged.
                            v = (Mathf.Clamp(v, Mathf.Min(vMin, vMax), Mathf.Max(vMin, vMax)) - vMin) / (vMax - vMin);
                        }
                        switch (pressedValue)
                        {
                            case PressedValue.One:
                                Value = v;
                                break;
                            case PressedValue.Zero:
                                Value = 1 - v;
                                break;
                            case PressedValue.MinusOne:
                                Value = -v;
                                break;
                        }
                        // The press time marks the moment the value leaves exactly zero, not the
                        // threshold crossing.
                        if (prev == 0 && Value > 0)
                        {
                            _pressTime = Time.time;
                        }
                        break;
                    }
                case Type.Button:
                    {
                        // The value is 1 while the named button or the optional key is held,
                        // otherwise 0.
                        Value = Input.GetButton(AxisName) || (keyCode != KeyCode.None && Input.GetKey(keyCode)) ? 1 : 0;
                        if (Value == 1 && prev == 0)
                        {
                            _pressTime = Time.time;
                        }
                        break;
                    }
            }
        }

        public void Reset()
        {
            // Writes the field directly, so no OnRelease fires even if the value was above the
            // threshold.
            _value = 0;
            _down = _up = false;
        }

        [JsonIgnore]
        public float Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Assigning an equal value changes nothing. For example, 0.5 to 0.7 fires OnPress,
                // 0.7 to 0.3 fires OnRelease, and 0.7 to 0.9 fires neither.
                if (_value != value)
                {
                    if (_value < _threshHold && value >= _threshHold)
                    {
                        _down = true;
                        OnPress?.Invoke();
                    }
                    if (_value >= _threshHold && value < _threshHold)
                    {
                        _up = true;
                        OnRelease?.Invoke();
                    }
                    _value = value;
                }
            }
        }

        public bool IsDown()
        {
            // Strictly above 0.6, whereas OnPress already fires at exactly 0.6.
            return _value > _threshHold;
        }

        public bool GetDown()
        {
            return _down;
        }

        public bool GetUp()
        {
            return _up;
        }
    }

    [Serializable]
    public class VrTriggerEvent
    {
        public List<VRTrigger> triggers;

        public float debugValue;

        public event Action OnPress;

        [JsonIgnore]
        public float Value
        {
            get
            {
                // A plain sum, so two fully pressed triggers give 2.
                float v = 0;
                foreach (VRTrigger t in triggers)
                {
                    v += t.Value;
                }
                return v;
            }
        }

        public void Update()
        {
            foreach (VRTrigger vRTrigger in triggers)
            {
                vRTrigger.Update();
            }
            debugValue = Value;
        }

        public void Bind()
        {
            foreach (VRTrigger trigger in triggers)
            {
                // Each Bind call adds another subscription, so UnBind must be called once per Bind
                // to stop relaying.
                trigger.OnPress += OnPressEvent;
            }
        }

        public void UnBind()
        {
            foreach (VRTrigger trigger in triggers)
            {
                trigger.OnPress -= OnPressEvent;
            }
        }

        private void OnPressEvent()
        {
            OnPress?.Invoke();
        }
    }
}
