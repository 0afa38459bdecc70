/*
 * Moves this object every physics step to orbit the replay's tracked object, with angle and height
 * steered by VR triggers or the arrow keys. The offset is rebuilt from angle, distance and
 * height.z in the tracked object's local space, and the camera is then pulled toward that point by
 * a lerp.
 */
using Cinemachine;
using Meltetor;
using UnityEngine;

public class CineMachineOrbitWithStick : CineMachineReplayBehaviour
{
    private CinemachineTransposer _transposer;

    public float rotationSpeed = 90;
    public float distance = 15;
    public float heightSpeed = 1;
    public float sideScaling = 0.5f;
    public float dampening = 0.1f;

    public bool setOffset = true;
    /// <summary>
    /// Orbit angle in degrees, reset to 0 on enable; each step adds input * rotationSpeed / 90, so
    /// holding an arrow key with rotationSpeed 90 adds one degree per fixed step.
    /// </summary>
    private float angle;

    /// <summary>
    /// x and y are the lower and upper limits for the height kept in z; z starts at 0, below the
    /// default lower limit of 3, so the keyboard path clamps it up to 3 on its first step.
    /// </summary>
    public Vector3 height = new Vector3(3, 25, 0);
    private VRTriggerOld _rotateTrigger;
    private VRTriggerOld _upTrigger;
    private DisplayReplay r;
    [SerializeField] private Vector3 relativeVector;

    public override void Awake()
    {
        base.Awake();
        _transposer = _vCam.GetCinemachineComponent<CinemachineTransposer>();
       
    }

    private void OnEnable()
    {
        r=FindObjectOfType<DisplayReplay>();
        angle = 0;
        if (JMonoSingleton<VRMeltetorHelper>.Instance.IsVREnabled)
        {
        }
    }

    private void FixedUpdate()
    {
        float input = 0;
        if (JMonoSingleton<VRMeltetorHelper>.Instance.IsVREnabled)
        {
            if (_rotateTrigger != null)
            {
                // Trigger values within ±0.1 are ignored as a dead zone.
                if (Mathf.Abs(_rotateTrigger.Value) > 0.1f)
                {
                    angle += _rotateTrigger.Value * rotationSpeed / 90;
                }

                if (Mathf.Abs(_upTrigger.Value) > 0.1f)
                    height.z = Mathf.Clamp(height.z + heightSpeed *  _upTrigger.Value / 90, height.x, height.y);
            }
        }
        else
        {
            input = (Input.GetKey(KeyCode.RightArrow) ? 1 :
                Input.GetKey(KeyCode.LeftArrow) ? -1 : 0);
            angle += input * rotationSpeed / 90;

            input = (Input.GetKey(KeyCode.UpArrow) ? 1 :
                Input.GetKey(KeyCode.DownArrow) ? -1 : 0);
            height.z = Mathf.Clamp(height.z + heightSpeed * input / 90, height.x, height.y);
        }

        var model = r.ReplayManager.TrackedObject;
        if (model != null)
        {
            // At angle 0 and distance 15 the offset is (0, 0, 15); at angle 90 it is (-15, 0, 0),
            // which sideScaling 0.5 then shrinks to (-7.5, 0, 0).
            relativeVector = (Quaternion.Euler(0, -angle, 0) * Vector3.forward) * distance;
            relativeVector.x *= sideScaling;

            Vector3 pos = model.transform.TransformPoint(relativeVector + height.z * Vector3.up);
            // The lerp factor is 1 - dampening, so with 0.1 the camera covers 90% of the remaining
            // gap each fixed step.
            transform.position = Vector3.Lerp(transform.position, pos, 1 - dampening);
        }
    }
}
