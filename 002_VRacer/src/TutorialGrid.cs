/*
 * Each frame eases headHelper toward the camera's pose, with the position expressed relative to
 * the camera's grandparent transform, then pins trackingArea to a fixed world position after all
 * updates.
 */
using UnityEngine;

public class TutorialGrid : MonoBehaviour
{
    public Transform headHelper;
    public Transform trackingArea;
    public Vector3 trackingAreaViewPos;
    public float dampening = 0.3f;

    private void Update()
    {
        var t = Globals.Camera.transform.parent.parent;
        // dampening is the fraction of the remaining gap closed per frame, so 0.3 covers 30% of
        // the distance each frame.
        headHelper.localPosition = Vector3.Lerp(headHelper.localPosition, t.InverseTransformPoint(Globals.Camera.transform.position), dampening);
        headHelper.rotation = Quaternion.Slerp(headHelper.rotation, Globals.Camera.transform.rotation, dampening);
    }

    private void LateUpdate()
    {
        trackingArea.position = trackingAreaViewPos;
    }
}
