// Stand-in for the DG.DemiLib namespace (Demigiant's utility library that ships with DOTween),
// written for this project: the game only imports the namespace, so it holds nothing usable.
namespace DG.DemiLib
{
    internal static class DemiLibNamespace
    {
    }
}
