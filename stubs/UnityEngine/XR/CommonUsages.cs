// Stand-in for UnityEngine.XR.CommonUsages (Unity engine), written for this project: the usages the
// game reads.
namespace UnityEngine.XR
{
    public static class CommonUsages
    {
        public static InputFeatureUsage<bool> userPresence = new InputFeatureUsage<bool>("UserPresence");
    }
}
