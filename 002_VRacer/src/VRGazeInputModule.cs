using Meltetor.VR;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The VR input module pointed by the head: its ray is the main camera's forward ray.
/// </summary>
public class VRGazeInputModule : VRInputModule
{
    /// <summary>
    /// Where the gaze meets the UI.
    /// </summary>
    public RaycastResult CurrentRaycast => new RaycastResult { worldPosition = HitPosition };

    public override void Process()
    {
        if (rayTransform == null && Camera.main != null)
        {
            rayTransform = Camera.main.transform;
        }
        base.Process();
    }
}
