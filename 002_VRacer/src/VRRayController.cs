using Meltetor.VR;
using UnityEngine;

/// <summary>
/// The ray from the camera: without VR it goes through the mouse, in VR along the view. It is used
/// without VR, and in VR while ForceCameraRay is set (rigs where the hands can't point, like the
/// Flyser), which also puts the UI input on head pointing. The object (and the ray's visual among
/// its children) follows the ray, and is shown only while the ray is used.
/// </summary>
public class VRRayController : MonoBehaviour
{
    /// <summary>
    /// Static so a rig can ask for it before any ray exists; it stays set for the session.
    /// </summary>
    public static bool ForceCameraRay { get; set; }

    public Camera view;
    public GameObject visual;

    bool Used => ForceCameraRay || !VRInput.isVR;

    void LateUpdate()
    {
        if (ForceCameraRay && VRHandedInputSelector.Exists && !VRHandedInputSelector.Instance.forceHeadPointing)
        {
            VRHandedInputSelector.Instance.forceHeadPointing = true;
            VRHandedInputSelector.Instance.RefreshHandsVisibility();
        }

        Camera cam = view != null ? view : Camera.main;
        if (visual)
        {
            visual.SetActive(Used && cam != null);
        }
        if (!Used || cam == null)
        {
            return;
        }

        Ray ray = VRInput.isVR ? new Ray(cam.transform.position, cam.transform.forward) : cam.ScreenPointToRay(Input.mousePosition);
        transform.SetPositionAndRotation(ray.origin, Quaternion.LookRotation(ray.direction));
    }
}
