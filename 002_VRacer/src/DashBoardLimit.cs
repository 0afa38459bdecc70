/*
 * Shows its object only while a dashboard float property is past a threshold. A positive value
 * means f >= value, a negative value means f <= value, and 0 never shows; invert flips the result.
 */
using UnityEngine;

public class DashBoardLimit : DashBoardElement
{
    public DashBoardController.DashBoardGradientType type;
    public bool invert;
    public float value;

    PropertyControllerFloat _p;

    private void Start()
    {
        if (Dash == null) return;
        _p = Dash.GetFloatProperty(type);
        _p.OnValueChanged += Refresh;
        // The object starts hidden, but the event subscription still calls Refresh while it is
        // inactive.
        gameObject.SetActive(false);
    }

    public float debugValue;

    void Refresh(float f)
    {
        debugValue = f;
        var b = (value > 0 && f >= value) || (value < 0 && f <= value);
        if (invert) b = !b;
        gameObject.SetActive(b);
    }

    private void OnDestroy()
    {
        if (_p != null) _p.OnValueChanged -= Refresh;
    }
}
