/*
 * Lets a controller stick or trigger drive a slider value. One combo picks the axis, or None, and
 * another picks a speed from a table. Each physics step, an axis reading outside a 0.2 dead zone
 * moves the value by speed times reading times deltaTime, then wraps it or clamps it to 0..1. Both
 * choices are saved in PlayerPrefs under keys built from the object's name.
 */
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;


public class UISticksBinder : MonoBehaviour
{
    public bool loop;

    public PropertyController<float> value = new PropertyController<float>();

    [Header("Controls")]
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private float[] _sliderSpeed = new float[] { 0.1f, 0.25f, 0.5f, 1f, 2f };

    [SerializeField]
    private ComboSliderController bindingController;
    [SerializeField]
    private ComboSliderController speedController;

    private int _initialSpeedIndex = 3;
    private int _initialBindingIndex = 5;

    private string BindingKey => name + ".binding";
    private string SpeedKey => name + ".speed";

    private SticksController _controller;

    private string[] _bindingLabel = new string[] { "LH", "LV", "RH", "RV", "T", "None" };
    private PropertyController<int> _speed = new PropertyController<int>();
    private PropertyController<int> _binding = new PropertyController<int>();
    private bool _started;

    void Start()
    {
        if (PlayerPrefs.HasKey(BindingKey))
        {
            // The speed key is read only when a binding key exists, since both are written
            // together.
            _initialBindingIndex = PlayerPrefs.GetInt(BindingKey);
            _initialSpeedIndex = PlayerPrefs.GetInt(SpeedKey);
        }

        _started = true;

        var m = new string[_sliderSpeed.Length];
        for (var i = 0; i < m.Length; ++i)
        {
            m[i] = _sliderSpeed[i].ToString();
        }

        _speed.Value = 1;
        // The range runs from 0 to the table length, and the labels are the speed values as text.
        speedController.Bind(_speed, new Vector2Int(0, _sliderSpeed.Length), m);
        _speed.Value = _initialSpeedIndex;

        _binding.Value = 1;
        bindingController.Bind(_binding, new Vector2Int(0, _bindingLabel.Length), _bindingLabel, null);
        _binding.Value = _initialBindingIndex;

        SliderBinder.Bind(slider.gameObject, value);
    }

    void OnDestroy()
    {
        if (_started)
        {
            // Prefs are written only if Start ran, so an instance that never started does not
            // store defaults.
            PlayerPrefs.SetInt(name + ".binding", _binding.Value);
            PlayerPrefs.SetInt(name + ".speed", _speed.Value);
        }
    }

    void FixedUpdate()
    {
        // Index 5 is the "None" binding and disables stick input.
        if (_binding.Value == 5)
        {
            return;
        }

        if (_controller == null)
        {
            // The SticksController is searched for on each step until one is found.
            _controller = FindObjectOfType<SticksController>();
        }
        if (_controller == null)
        {
            return;
        }

        var v = _controller.Value((SticksController.SticksMap)_binding.Value);

        if (Mathf.Abs(v) > 0.2f)
        {
            // Speed index 3 (1) with a reading of 0.5 and a deltaTime of 0.02 adds 0.01.
            value.Value += _sliderSpeed[Mathf.Clamp(_speed.Value, 0, _sliderSpeed.Length - 1)] * v * Time.deltaTime;

            if (loop)
            {
                // Wrapping keeps the value in 0..1: -0.05 becomes 0.95 and 1.02 becomes 0.02.
                value.Value = (1f + value.Value) % 1;
            }
            else
            {
                value.Value = Mathf.Clamp01(value.Value);
            }
        }
    }
}
