/*
 * Every LateUpdate the object is turned to follow the main camera. It either copies the camera's
 * full rotation or, in the Y modes, yaws only along the camera's flattened forward or its reverse.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public enum Type { All, Y, YNegative }
    public Type type;

    void LateUpdate()
    {
        Transform lookTarget = Globals.Camera.transform;
        switch (type)
        {
            case Type.All:
                transform.rotation = lookTarget.rotation;
                break;
            case Type.Y:
                Vector3 forward = lookTarget.forward;
                forward.y = 0.0f;
                transform.rotation = Quaternion.LookRotation(forward.normalized);
                break;
            case Type.YNegative:
                // The reversed forward makes the object's front face back toward the camera
                // instead of away from it.
                Vector3 forwardFlat = -lookTarget.forward;
                forwardFlat.y = 0.0f;
                transform.rotation = Quaternion.LookRotation(forwardFlat.normalized);
                break;
        }
    }
}
