using UnityEngine;

/// <summary>
/// Smooths a transform moved in fixed steps: between steps it shows the pose blended from the one
/// before the last step to the one after it, by how far the frame is into the next step, and
/// before each fixed step it puts the simulated pose back. A pose set by someone else while the
/// blended one was shown is taken as a teleport. OnDidTeleport drops the blend (call it after
/// moving the transform in one go); disableInterpolators turns every interpolator off.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class TransformInterpolator : MonoBehaviour
{
    public static bool disableInterpolators;

    private Vector3 _previousPosition;
    private Quaternion _previousRotation = Quaternion.identity;
    private Vector3 _latestPosition;
    private Quaternion _latestRotation = Quaternion.identity;
    private Vector3 _shownPosition;
    private Quaternion _shownRotation = Quaternion.identity;
    private bool _showing;

    private void OnEnable()
    {
        OnDidTeleport();
    }

    private void OnDisable()
    {
        Restore();
    }

    private void FixedUpdate()
    {
        Restore();
        _previousPosition = transform.position;
        _previousRotation = transform.rotation;
    }

    private void Update()
    {
        Restore();
        _latestPosition = transform.position;
        _latestRotation = transform.rotation;
        if (disableInterpolators || Time.fixedDeltaTime <= 0)
        {
            return;
        }
        float t = Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime);
        _shownPosition = Vector3.Lerp(_previousPosition, _latestPosition, t);
        _shownRotation = Quaternion.Slerp(_previousRotation, _latestRotation, t);
        transform.SetPositionAndRotation(_shownPosition, _shownRotation);
        _showing = true;
    }

    public void OnDidTeleport()
    {
        Restore();
        _previousPosition = _latestPosition = transform.position;
        _previousRotation = _latestRotation = transform.rotation;
    }

    /// <summary>
    /// Puts the simulated pose back if the blended one is still shown.
    /// </summary>
    private void Restore()
    {
        if (!_showing)
        {
            return;
        }
        _showing = false;
        if (transform.position == _shownPosition && transform.rotation == _shownRotation)
        {
            transform.SetPositionAndRotation(_latestPosition, _latestRotation);
        }
        else
        {
            _previousPosition = _latestPosition = transform.position;
            _previousRotation = _latestRotation = transform.rotation;
        }
    }
}
