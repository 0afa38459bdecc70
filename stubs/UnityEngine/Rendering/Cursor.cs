// Stand-in for UnityEngine.Cursor (Unity engine), written for this project: plain, holds its state.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            visible = true;
        }
    }
}
