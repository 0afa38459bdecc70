// Stand-in for UnityEngine.UI.LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup and
// VerticalLayoutGroup (Unity UI package), written for this project: plain, hold their settings;
// children are not moved.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    /// <summary>
    /// Only spacing and the two height flags are kept. Unity's width flags, padding and child
    /// alignment do not exist on this stub.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set { m_ChildForceExpandHeight = value; }
        }

        public bool childControlHeight
        {
            get { return m_ChildControlHeight; }
            set { m_ChildControlHeight = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
