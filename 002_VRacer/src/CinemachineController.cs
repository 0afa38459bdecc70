/*
 * Moves the object named CinemachineTarget under the followed bike's model, at a set local offset
 * and matching the bike's rotation, and redoes this only when its parent differs.
 */
using UnityEngine;

public class CinemachineController : TargetCamera
{
    public Transform cinemachineTarget;
    public Vector3 offset;

    private void Awake()
    {
        if (cinemachineTarget == null)
            cinemachineTarget = GameObject.Find("CinemachineTarget").transform;
    }

    void FixedUpdate()
    {
        if (_ai != null && cinemachineTarget.parent != _ai.model)
        {
            cinemachineTarget.SetParent(_ai.model);
            cinemachineTarget.localPosition = offset;
            cinemachineTarget.rotation = _ai.transform.rotation;
        }
    }
}
