/*
 * VRTriggerOld reads one input axis or button, picks the input name by hand and rescales the
 * reading to a pressed value. It raises OnPress and OnRelease when that value crosses 0.9.
 * VrTriggerEvent polls a list of these, sums their values and re-raises their presses as its own.
 * Runtime state is kept out of JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class VRTriggerOld
{
    public enum PressedValue
    {
        One,
        Zero,
        MinusOne
    }

    public enum Type
    {
        Axis,
        Button
    }

    public enum Hand
    {
        Single,
        Main,
        Other
    }

    public string id;
    public List<string> inputName = new List<string>();
    public Type type;
    public Hand hand;
    public PressedValue pressedValue;
    public int keyAsciiCode = -1;
    public float vMin;
    public float vMax;
    /// <summary>
    /// Single uses the first name, while Main and Other index the list by the current controller
    /// indices, so inputName needs an entry for each index they can take.
    /// </summary>
    [JsonIgnore]
    string AxisName => (hand == Hand.Single) ? inputName[0] : ((hand == Hand.Main) ? inputName[VRController.MainControllerIndex] : inputName[VRController.OtherControllerIndex]);

    float _threshHold = .9f;
    [SerializeField, JsonIgnore]
    private float _value;

    [JsonIgnore]
    public float Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                // Fires on edges only: rising to 0.9 or above fires OnPress, falling below fires
                // OnRelease, and an unchanged value fires nothing.
                if (_value < _threshHold && value >= _threshHold && OnPress != null)
                    OnPress();
                if (OnRelease != null && _value >= _threshHold && value < _threshHold)
                    OnRelease();
                _value = value;
            }
        }
    }

    [JsonIgnore]
    public bool IsDown => _value > _threshHold;

    public event Action OnPress;
    public event Action OnRelease;

    public void Update()
    {
        switch (type)
        {
            case Type.Axis:
            {
                var v = Input.GetAxis(AxisName);
                // Maps vMin..vMax onto 0..1 after clamping: with -1..1, a raw 0.5 becomes 0.75,
                // and a reversed 1..0 range gives 1 - v. Equal bounds leave the raw value.
                if (vMin != vMax)
                    v = (Mathf.Clamp(v, Mathf.Min(vMin, vMax), Mathf.Max(vMin, vMax)) - vMin) / (vMax - vMin);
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

                break;
            }
            case Type.Button:
                // A held button or key gives 1, otherwise 0; a key code of 0 or less turns the key
                // check off.
                Value = (Input.GetButton(AxisName) || (keyAsciiCode > 0 && Input.GetKey((KeyCode)keyAsciiCode))) ? 1 : 0;
                break;
        }
    }

    public void Reset()
    {
        // Clears the value without events, so the next rise past the threshold fires OnPress
        // again.
        _value = 0;
    }
}

[Serializable]
public class VrTriggerEvent
{
    public List<VRTriggerOld> triggers;

    [JsonIgnore]
    public float Value
    {
        get
        {
            float res = 0;
            foreach (var t in triggers)
                res += t.Value;
            return res;
        }
    }

    public float debugValue;

    public event Action OnPress;

    public void Update()
    {
        foreach (var t in triggers)
            t.Update();
        debugValue = Value;
    }

    /// <summary>
    /// Each Bind adds one subscription per trigger, so it must be paired with UnBind to avoid
    /// repeated forwarding.
    /// </summary>
    public void Bind()
    {
        foreach (var t in triggers)
            t.OnPress += OnPressEvent;
    }

    public void UnBind()
    {
        foreach (var t in triggers)
            t.OnPress -= OnPressEvent;
    }

    void OnPressEvent()
    {
        if (OnPress != null)
            OnPress();
    }
}
