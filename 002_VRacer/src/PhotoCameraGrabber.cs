/*
 * At Start, gives a VRViewRotateWithControllers this transform and a smoothed-normal callback,
 * then disables itself.
 */
using Meltetor.VR;
using UnityEngine;

public class PhotoCameraGrabber : MonoBehaviour
{
    public VRViewRotateWithControllers viewRotateWithControllers;
    
    // Start is called before the first frame update
    void Start()
    {
        if (viewRotateWithControllers)
        {
            viewRotateWithControllers.GetNormal = GetNormalDelegate;
            viewRotateWithControllers.photoCamera = transform;
        }

        enabled = false;
    }

    /// <summary>
    /// Requires every hit collider to carry a PhysicsMeshWithSmoothNormals.
    /// </summary>
    private Vector3 GetNormalDelegate(RaycastHit hit)
    {
        return hit.collider.GetComponent<PhysicsMeshWithSmoothNormals>().SmoothedNormal(hit);
    }
}
