/*
 * Steering source driven by head lean, the stick, or both, as chosen by the chestAndSticks
 * setting; the head tracker is found lazily on the first read.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ChestInput : ISteerInput
{

    [JsonIgnore]
    public float Steer
    {
        get
        {

            if (_tracker == null)
                _tracker = Object.FindObjectOfType<BikeHeadTracker>();

            // Stick values within 0.1 of zero count as 0. Each read moves the smoothed value 25%
            // toward its target, so a full stick (1) from rest reads 0.25, then about 0.44.
            _lastStickInput = Mathf.Lerp(_lastStickInput, Mathf.Abs(InputController.Instance.Stick.x) > 0.1f ? InputController.Instance.Stick.x : 0, 0.25f);

            switch (LocalSettingsManager.Instance.Settings.chestAndSticks.Value)
            {
                // Mode 0 adds head and stick and clamps the sum to -1..1; mode 1 uses the head
                // only; any other value uses the stick only.
                case 0:
                    _lastInput = _tracker.HeadPositionClamped.x;
                    _lastInput = Mathf.Clamp(_lastInput + _lastStickInput, -1, 1);
                    break;
                case 1:
                    _lastInput = _tracker.HeadPositionClamped.x;
                    break;
                default:
                    _lastInput = _lastStickInput;
                    break;
            }

            return _lastInput;
        }
    }
    /// <summary>
    /// InputController copies this into the head tracker's sideTrackingRange every frame.
    /// </summary>
    public float CurrentValue { get; set; } = 0.2f;

    [JsonIgnore]
    public Vector2 Range { get; } = new Vector2(0.15f, 0.4f);

    private BikeHeadTracker _tracker;

    private float _lastInput;
    private float _lastStickInput;
}
