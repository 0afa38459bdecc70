// Stand-in for UnityEngine.UI.Graphic (Unity UI package), written for this project: the base of
// the visible UI elements: color, material, raycast target, the canvas it belongs to, its depth in
// that canvas's draw order, and whether a screen point hits it. The mesh is not built or drawn;
// cross-fades set the CanvasRenderer's color at once.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [System.NonSerialized] private CanvasRenderer m_CanvasRenderer;

        internal static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = new Material((Shader)null) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest enabled Canvas up the parents, or null.</summary>
        public Canvas canvas { get { return UISystem.NearestCanvas(gameObject); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        /// <summary>The draw order within the root canvas (later draws on top), or -1 when not drawn.</summary>
        public int depth
        {
            get
            {
                Canvas c = canvas;
                if (c == null || !IsActive()) return -1;
                int index = 0;
                foreach (Graphic g in c.rootCanvas.GetComponentsInChildren<Graphic>())
                {
                    if (g == this) return index;
                    if (g.IsActive()) index++;
                }
                return -1;
            }
        }

        internal virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        /// <summary>Fills the mesh: by default one quad over the rect in the graphic's color.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal Rect GetPixelAdjustedRect() { return rectTransform == null ? Rect.zero : rectTransform.rect; }

        /// <summary>Whether a screen point that falls on the rect hits this graphic: no CanvasGroup above stops raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            return UISystem.GroupsBlockRaycasts(gameObject);
        }

        internal virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        internal virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color current = canvasRenderer.GetColor();
            Color next = useRGB ? targetColor : new Color(current.r, current.g, current.b, targetColor.a);
            if (!useAlpha) next.a = current.a;
            canvasRenderer.SetColor(next);
        }
    }
}
