using UnityEngine;

/// <summary>
/// Keeps this transform on a target's pose, after the target moved each frame; disable it to let
/// the object move on its own.
/// </summary>
public class MatchTransform : MonoBehaviour
{
    public Transform target;
    public bool matchPosition = true;
    public bool matchRotation = true;
    [Tooltip("Offset in the target's space.")]
    public Vector3 positionOffset;
    public Vector3 rotationOffset;

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        if (matchPosition)
        {
            transform.position = target.TransformPoint(positionOffset);
        }
        if (matchRotation)
        {
            transform.rotation = target.rotation * Quaternion.Euler(rotationOffset);
        }
    }
}
