/*
 * Follow camera for the bike chosen by TargetCamera. LateUpdate puts the camera on the bike and
 * backs it off along its own view axis. An on-screen ">" button bumps targetIndex so that the base
 * Update switches bikes.
 */
using UnityEngine;

public class AICameraFollow : TargetCamera
{
    public float _offset = 30;
    public Vector3 angle = new Vector3(45, 0, 0);

    private void Awake()
    {
        transform.rotation = Quaternion.Euler(angle);
    }

    public float wheelSensitivity = 0.01f;

    public override void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            // The distance changes by a fraction of itself per wheel step and stays within 10 to
            // 1500; for example, an axis value of 1 turns 30 into 30.3.
            _offset = Mathf.Clamp(
                _offset * (1 + wheelSensitivity * Input.GetAxis("Mouse ScrollWheel")),
                10, 1500);
        }

        base.Update();
    }

    void LateUpdate()
    {
        if (_ai == null)
            return;
        Globals.Camera.transform.position = _ai.transform.position;
        Globals.Camera.transform.Translate(0, 0, -_offset, Space.Self);
    }

    private void OnGUI()
    {
        if (_ai != null)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(">"))
            {
                targetIndex++;
            }

            GUILayout.Label(_ai.name);
            GUILayout.EndHorizontal();
        }
    }
}
