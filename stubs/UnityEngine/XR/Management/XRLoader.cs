// Stand-in for UnityEngine.XR.Management.XRLoader (XR Plugin Management package), written for this
// project: plain.
namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
    }
}
