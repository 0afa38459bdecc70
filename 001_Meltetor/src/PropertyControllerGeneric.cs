/*
 * A struct-typed version of the same notifying holder. Assigning a different value raises
 * OnValueWillChange with the old value and OnValueChanged with the new one, and the old value is
 * kept for RestorePreviousValue.
 */
using System;

public class PropertyController<T> where T : struct
{
    private T _value;
    private T _previousValue;
    public T Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Types that don't implement IComparable count as changed on every assignment, so both
            // events always fire for them. Comparable types skip the update when CompareTo returns
            // 0.
            if (!(_value is IComparable comp) || comp.CompareTo(value) != 0)
            {
                OnValueWillChange?.Invoke(_value);
                _previousValue = _value;
                _value = value;
                OnValueChanged?.Invoke(_value);
            }
        }
    }
    public event Action<T> OnValueWillChange;
    public event Action<T> OnValueChanged;
    public PropertyController(T t)
    {
        _value = t;
    }

    public PropertyController()
    { }

    public void SetValueAndForceEvents(T value)
    {
        if (!(_value is IComparable comp) || comp.CompareTo(value) != 0)
        {
            Value = value;
        }
        else
        {
            OnValueWillChange?.Invoke(_value);
            OnValueChanged?.Invoke(_value);
        }
    }

    public void RestorePreviousValue()
    {
        // The value being replaced becomes the new previous value, so repeated calls alternate
        // between the two.
        Value = _previousValue;
    }

    public void ClearEventListeners()
    {
        // This drops every subscriber to both events, including ones added by other objects.
        OnValueChanged = null;
        OnValueWillChange = null;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
