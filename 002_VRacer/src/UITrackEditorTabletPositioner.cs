/*
 * In VR only, the tablet follows the hand that is probably not dominant, at an offset and
 * rotation. Each frame it eases position and rotation toward the target, using a blend factor that
 * grows with the gap.
 */
using Meltetor.VR;
using UnityEngine;

public class UITrackEditorTabletPositioner : MonoBehaviour
{
    public VRHand hand;
    public Vector3 positionOffset;
    public Vector3 rotation;
    public float dampening = 0.5f;
    public float smoothDampening = 0.05f;
    public Vector2 moveDistance = new Vector2(0.005f, 0.04f);
    public Vector2 moveRotation = new Vector2(1f, 5f);


    private void Start()
    {
        if (!VRInput.isVR)
        {
            this.enabled = false;
            return;
        }

        if(hand == null)
            hand = VRHandedInputSelector.Instance.IsUserProbablyRightHanded
            ? VRHandedInputSelector.Instance.LeftHand.GetComponent<VRHand>()
            : VRHandedInputSelector.Instance.RightHand.GetComponent<VRHand>();
        // A left hand mirrors the tilt by negating the y and z Euler angles.
        if(hand.Hand == HandType.LEFT)
        {
            rotation.y *= -1f;
            rotation.z *= -1f;
        }
    }
    private void LateUpdate()
    {
        if (hand != null)
        {
            Vector3 targetPos = hand.TransformRightHandPosition(positionOffset);
            float d = (targetPos - this.transform.position).magnitude;

            // Small gaps use smoothDampening and large ones use dampening. A gap of 0.0225 with
            // the default range gives t=0.5, so the blend is 0.275.
            d = Mathf.Clamp01((d - moveDistance.x) / (moveDistance.y - moveDistance.x));
            d = Mathf.Lerp(smoothDampening, dampening, d);

            this.transform.position = Vector3.Lerp(this.transform.position, targetPos, d);

            Quaternion oldRot = transform.rotation;
            Quaternion targetRot = hand.transform.rotation * Quaternion.Euler(rotation);

            d = Quaternion.Angle(oldRot, targetRot);
            // Works like the distance blend, but on the angle in degrees, from 1 to 5.
            d = Mathf.Clamp01((d - moveRotation.x) / (moveRotation.y - moveRotation.x));
            d = Mathf.Lerp(smoothDampening, dampening, d);

            transform.rotation = Quaternion.Slerp(oldRot, targetRot, d);
        }
    }
}
