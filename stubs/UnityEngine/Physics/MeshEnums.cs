// Stand-in for UnityEngine.MeshTopology and UnityEngine.Rendering.IndexFormat (Unity engine),
// written for this project: plain enums.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
