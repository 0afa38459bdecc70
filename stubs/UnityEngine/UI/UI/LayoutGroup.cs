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
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public bool childForceExpandWidth
        {
            get { return m_ChildForceExpandWidth; }
            set { m_ChildForceExpandWidth = value; }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set { m_ChildForceExpandHeight = value; }
        }

        public bool childControlWidth
        {
            get { return m_ChildControlWidth; }
            set { m_ChildControlWidth = value; }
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
