// Stand-in for UnityEngine.XR.XRNode (Unity engine), written for this project.
namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye,
        RightEye,
        CenterEye,
        Head,
        LeftHand,
        RightHand
    }
}
