/*
 * Holds a float and notifies listeners around each real change. OnValueWillChange receives the old
 * value, then OnValueChanged receives the new one, and the old value is kept so
 * RestorePreviousValue can switch back.
 */
using System;

public class PropertyControllerFloat
{
    private float _value;
    private float _previousValue;
    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Exact equality means assigning the same value raises no events.
            if (_value != value)
            {
                OnValueWillChange?.Invoke(_value);
                _previousValue = _value;
                _value = value;
                OnValueChanged?.Invoke(_value);
            }
        }
    }
    public event Action<float> OnValueWillChange;
    public event Action<float> OnValueChanged;
    public PropertyControllerFloat(float t)
    {
        _value = t;
    }

    public PropertyControllerFloat()
    { }

    public void SetValueAndForceEvents(float value)
    {
        if (_value != value)
        {
            Value = value;
        }
        else
        {
            // When the value is unchanged, both events still fire with the current value, and
            // _previousValue is left untouched.
            OnValueWillChange?.Invoke(_value);
            OnValueChanged?.Invoke(_value);
        }
    }

    public void RestorePreviousValue()
    {
        // This goes through the setter, so the value being replaced becomes the new previous
        // value. Calling it twice toggles between the two values.
        Value = _previousValue;
    }

    public void ClearEventListeners()
    {
        OnValueChanged = null;
        OnValueWillChange = null;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
