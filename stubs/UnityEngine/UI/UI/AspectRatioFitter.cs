// Stand-in for UnityEngine.UI.AspectRatioFitter (Unity UI package), written for this project:
// fitting in its parent (the one mode the game's pages use) it sizes its RectTransform to its
// ratio, as the package does, when the ratio or the mode changes and on enable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            FitInParent = 3
        }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set
            {
                if (m_AspectMode == value) return;
                m_AspectMode = value;
                UpdateRect();
            }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                if (m_AspectRatio == value) return;
                m_AspectRatio = value;
                UpdateRect();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive() || m_AspectMode != AspectMode.FitInParent) return;
            // stretched over the parent, then the side the ratio asks shortened
            RectTransform rt = (RectTransform)transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
            RectTransform parent = rt.parent as RectTransform;
            Vector2 size = parent == null ? Vector2.zero : parent.rect.size;
            if (size.y * m_AspectRatio >= size.x)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.x / m_AspectRatio);
            else
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.y * m_AspectRatio);
        }
    }
}
