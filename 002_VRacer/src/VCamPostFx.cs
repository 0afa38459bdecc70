/*
 * Per virtual camera display name, depth of field values and shutter angle.
 */
using UnityEngine;

public class VCamPostFx : MonoBehaviour
{
    public string vcamName;
    public bool enableDof = true;
    public float dofDistance = 2;
    [Range(0.01f, 0.2f)] public float dofAperture = 0.1f;
    [Range(1, 20)] public float dofFocalLength = 1;

    [Range(1, 360)] public float shutterAngle = 270;
}
