// Stand-in for UnityEngine.MeshRenderer (Unity engine), written for this project: plain, a
// Renderer that draws the mesh of the object's MeshFilter; everything it has comes from Renderer.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
