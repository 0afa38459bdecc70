/*
 * Holds one value, raises events before and after each change, and remembers the prior value.
 */
using System;
using UnityEngine;
public class PropertyController
{
    private object _value;
    public object Value
    {
        get
        { return _value; }
        set
        {
            // Only an IComparable current value is compared; a null or other current value always
            // counts as a change.
            if (!(_value is IComparable) || (_value as IComparable).CompareTo(value) != 0)
            {
                if (OnValueWillChange != null) OnValueWillChange(_value);
                _previousValue = _value;
                _value = value;
                if (OnValueChanged != null) OnValueChanged(_value);
            }
        }
    }

    public event Action<object> OnValueWillChange;
    public event Action<object> OnValueChanged;

    public PropertyController(object o = null)
    {
        _value = o;
    }

    public void SetValueAndForceEvents(object value)
    {
        if (!(_value is IComparable) || (_value as IComparable).CompareTo(value) != 0)
        {
            this.Value = value;
        }
        else
        {
            // An equal value still fires both events with the current value, and the previous
            // value stays as it was.
            if (OnValueWillChange != null) OnValueWillChange(_value);
            if (OnValueChanged != null) OnValueChanged(_value);
        }
    }

    object _previousValue;
    public void RestorePreviousValue()
    {
        // Uses the setter, so after setting 1 then 2, restoring gives 1 and makes 2 the previous
        // value.
        Value = _previousValue;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
