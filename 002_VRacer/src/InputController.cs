/*
 * Chooses the bike's input source and feeds Input System callbacks into InputProxy. At Start it
 * takes the DefaultInput stored in the local settings. If a main bike exists, it gets mouse input
 * outside VR. In VR it gets the default input, plus proxy triggers that read button states
 * recorded by OnFire, OnEnergy and OnPause, with recenter taken from the default input. ChestInput
 * reads the OnStick value.
 */
using Meltetor.VR;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputController : JMonoSingleton<InputController>
{
    public bool mouseAutoAccelerate = false;

    [SerializeField]
    private DefaultInput _defaultInput;
    public DefaultInput DefaultInput => _defaultInput;

    private BikeHeadTracker _tracker;
    private BikeHeadTracker Tracker
    {
        get
        {
            if (_tracker == null)
                _tracker = UnityEngine.Object.FindObjectOfType<BikeHeadTracker>();

            return _tracker;
        }
    }

    /// <summary>
    /// Only logs an error; the passed input is not installed.
    /// </summary>
    public void OverrideController(IExternalHardwareInput input)
    {
        Debug.LogError("OverrideController Not Supported ");
    }

    /// <summary>
    /// Raised on presses of fire or energy, not pause.
    /// </summary>
    public event System.Action OnAnyButton;

    private void Start()
    {
        _defaultInput = LocalSettingsManager.Instance.Settings.inputSettings;
        if (Globals.MainBike != null)
        {
            if (!VRInput.isVR)
            {
                Globals.MainBike.externalHardwareInput = new MouseInput(mouseAutoAccelerate);                
            }
            else
            {
                Globals.MainBike.externalHardwareInput = _defaultInput;
                JMonoSingleton<InputProxy>.Instance.PressFire = new InputProxy.InputTrigger(PressFire);
                JMonoSingleton<InputProxy>.Instance.PressEnergy = new InputProxy.InputTrigger(PressEnergy);
                JMonoSingleton<InputProxy>.Instance.PressPause = new InputProxy.InputTrigger(PressPause);
                // Recenter comes from the default input's VR trigger, not from an Input System
                // callback.
                JMonoSingleton<InputProxy>.Instance.PressRecenter = new InputProxy.InputTrigger(_defaultInput.PressRecenter);
            }
        }
    }

    public Vector2 Stick => _stick;

    [SerializeField]
    private Vector2 _stick;

    /// <summary>
    /// Held as the latest stick vector until the next callback replaces it.
    /// </summary>
    public void OnStick(InputValue value)
    {
        _stick = value.Get<Vector2>();
    }

    private void Update()
    {
        if (Tracker)
        {
            // Keeps the tracker's side range in step with the chest sensitivity setting.
            Tracker.sideTrackingRange = _defaultInput.ChestInput.CurrentValue;
        }
    }

    [Header("Debug")]
    [SerializeField]
    private bool _fire;

    public void OnFire(InputValue value)
    {
        // The pressed state holds until the next callback for this action, so PressFire reports
        // true on every read in between.
        _fire = value.isPressed;
        if (_fire)
            OnAnyButton?.Invoke();
    }

    [Header("Debug")]
    [SerializeField]
    private bool _energy;

    public void OnEnergy(InputValue value)
    {
        _energy = value.isPressed;
        if (_energy)
            OnAnyButton?.Invoke();
    }

    [Header("Debug")]
    [SerializeField]
    private bool _pause;

    public void OnPause(InputValue value)
    {
        _pause = value.isPressed;
    }

    private bool PressFire() => _fire;

    private bool PressEnergy() => _energy;

    private bool PressPause() => _pause;
}
