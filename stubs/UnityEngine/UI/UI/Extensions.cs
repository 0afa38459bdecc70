// Stand-in for the namespace UnityEngine.UI.Extensions (Unity UI Extensions package), written for
// this project: the game imports the namespace but uses none of its types, so it holds only a marker.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
