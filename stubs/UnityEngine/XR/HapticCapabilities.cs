// Stand-in for UnityEngine.XR.HapticCapabilities (Unity engine), written for this project.
namespace UnityEngine.XR
{
    public struct HapticCapabilities
    {
        public bool supportsImpulse { get; set; }
    }
}
