// Stand-in for UnityEngine.RectTransformUtility (Unity engine), written for this project: the
// point in a rect's local plane under a screen point.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            return UISystem.ScreenPointToLocal(rect, screenPoint, cam, out localPoint);
        }
    }
}
