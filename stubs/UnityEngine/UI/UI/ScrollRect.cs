// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package), written for this project: plain;
// nothing scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
    }
}
