/*
 * Shows the calibration box while enabled and raises OnDidCalibrate whenever the linked grabber is
 * released. A context-menu command raises the same event for testing in the editor.
 */
using UnityEngine;

public class Calibration : MonoBehaviour
{
    public GameObject calibrationBox;
    public bool showControllers = true;

    public Vector3 calibrationMin;
    public Vector3 calibrationMax;

    public Vector3 _originalOffset;

    public bool didCalibrate;

    public Vector3 offsetFromHeadInBubble;

    public System.Action OnDidCalibrate;

    public VRGrabWorld grabber;

    private void Start()
    {
        grabber.OnRelease += () =>
        {
            OnDidCalibrate?.Invoke();
        };
    }

    private void OnEnable()
    {
       calibrationBox.SetActive(true);
    }

    [ContextMenu("SimulateCalibration")]
    void SimulateCalibration()
    {
        OnDidCalibrate?.Invoke();
    }

    private void OnDisable()
    {
        calibrationBox.SetActive(false);
    }
}
