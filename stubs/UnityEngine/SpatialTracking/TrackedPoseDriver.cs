// Stand-in for UnityEngine.SpatialTracking.TrackedPoseDriver (XR Legacy Input Helpers package),
// written for this project: while a headset is present, its object takes the headset's tracked pose
// (the centre eye) as its local pose, each frame before the game's scripts run.
using UnityEngine.XR;

namespace UnityEngine.SpatialTracking
{
    [DefaultExecutionOrder(-30000)]
    public class TrackedPoseDriver : MonoBehaviour
    {
        private void Update()
        {
            if (XRState.Present)
            {
                transform.localPosition = InputTracking.GetLocalPosition(XRNode.CenterEye);
                transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);
            }
        }
    }
}
