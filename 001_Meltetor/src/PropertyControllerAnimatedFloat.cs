/*
 * Eases a float toward a target at a fixed rate per unscaled second. Setting Value records the
 * target and registers this object with AnimatedFloatController, and each Step call moves the
 * current value closer and reports whether it has arrived.
 */
using UnityEngine;

public class PropertyControllerAnimatedFloat
{
    private float _target;
    private float _value;
    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            _target = value;
            // A registration happens only when a move is needed, so assigning the current value
            // queues nothing.
            if (_target != _value)
            {
                AnimatedFloatController.Instance.Add(this);
            }
        }
    }

    public event System.Action<float> OnValueChanged;

    private float _step = 5;

    public PropertyControllerAnimatedFloat(float t, float time = 0.2f)
    {
        _target = t;
        _value = t;
        // The rate is in units per second: a time of 0.2 gives 5, so going from 0 to 1 takes 0.2
        // seconds and going from 0 to 2 takes 0.4.
        _step = 1 / time;
    }

    public void SetValueAndForceEvents(float value)
    {
        _value = value;
        _target = value;
        OnValueChanged?.Invoke(_value);
    }


    public bool Step()
    {

        if (_value < _target)
        {
            // Min and Max clamp the value onto the target, so it never overshoots and the equality
            // check below can succeed.
            _value = Mathf.Min(_target, _value + _step * Time.unscaledDeltaTime);
        }
        else
        {
            _value = Mathf.Max(_target, _value - _step * Time.unscaledDeltaTime);
        }

        OnValueChanged?.Invoke(_value);

        return _value == _target;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
