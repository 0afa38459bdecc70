// Stand-in for UnityEngine.Cursor (Unity engine), written for this project: plain, holds its state.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
