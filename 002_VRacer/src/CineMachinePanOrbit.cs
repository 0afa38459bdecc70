/*
 * Circles a virtual camera's Transposer follow offset around its look-at target. Each time it is
 * enabled it starts on a random side (0 or 180 degrees), then advances rotationSpeed degrees per
 * second.
 */
using System;
using Cinemachine;
using Meltetor;
using UnityEngine;

public class CineMachinePanOrbit : CineMachineReplayBehaviour
{
    private CinemachineTransposer _transposer;

    public float rotationSpeed = 90;
    public float distance = 4;

    private float angle;

    public override void Awake()
    {
        base.Awake();
        _transposer = _vCam.GetCinemachineComponent<CinemachineTransposer>();
    }

    private void OnEnable()
    {
        angle = UnityEngine.Random.value > 0.5f ? 180 : 0;
        SetOffset();
    }

    private void FixedUpdate()
    {
        if (rotationSpeed != 0)
        {
            angle += rotationSpeed * Time.fixedDeltaTime;
            SetOffset();
        }
    }

    private void SetOffset()
    {
        if (_vCam.LookAt != null)
        {
            // The target's right axis is flattened and turned by -angle, then scaled by distance;
            // the old y offset is kept, so only the horizontal position orbits.
            Vector3 vector = (Quaternion.Euler(0, -angle, 0) * PlaneVector(_vCam.LookAt.right)) * distance;
            vector.y = _transposer.m_FollowOffset.y;
            _transposer.m_FollowOffset = vector;
        }
    }
}
