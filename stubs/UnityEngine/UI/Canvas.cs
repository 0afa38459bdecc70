// Stand-in for UnityEngine.Canvas and RenderMode (Unity engine), written for this project: the
// root of a UI; a root canvas in Screen Space - Overlay (or Screen Space - Camera without a camera)
// has its RectTransform driven to cover the screen in pixels, one in Screen Space - Camera is placed
// planeDistance in front of its camera filling the view. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> s_Canvases = new List<Canvas>();

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private int m_SortingLayerID;

        public Canvas()
        {
            UISystem.Hook();
            s_Canvases.Add(this);
        }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set
            {
                m_RenderMode = value;
                UpdateScreenLayout();
            }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        internal float planeDistance
        {
            get { return m_PlaneDistance; }
            set { m_PlaneDistance = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public int sortingLayerID
        {
            get { return m_SortingLayerID; }
            set { m_SortingLayerID = value; }
        }

        /// <summary>The enabled canvas in the parents, or null.</summary>
        internal Canvas parentCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled && t.gameObject.activeInHierarchy) return c;
                }
                return null;
            }
        }

        public bool isRootCanvas { get { return parentCanvas == null; } }

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = parentCanvas; p != null; p = p.parentCanvas) c = p;
                return c;
            }
        }

        /// <summary>The sorting order this canvas draws with: its own if root or overriding, else its parent's.</summary>
        internal int effectiveSortingOrder
        {
            get
            {
                Canvas p = parentCanvas;
                return p == null || overrideSorting ? sortingOrder : p.effectiveSortingOrder;
            }
        }

        internal int effectiveSortingLayer
        {
            get
            {
                Canvas p = parentCanvas;
                return p == null || overrideSorting ? sortingLayerID : p.effectiveSortingLayer;
            }
        }

        /// <summary>Whether the canvas is positioned in screen pixels (no camera projects it).</summary>
        internal bool isScreenOverlay
        {
            get
            {
                Canvas root = rootCanvas;
                return root.renderMode == RenderMode.ScreenSpaceOverlay || (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera == null);
            }
        }

        /// <summary>Drives the RectTransform of a root screen-space canvas, as the engine does every frame.</summary>
        internal void UpdateScreenLayout()
        {
            if (m_GameObject == null || m_Destroyed || !isRootCanvas || m_RenderMode == RenderMode.WorldSpace) return;
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            Vector2 screen = UISystem.ScreenSize;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(screen.x / m_ScaleFactor, screen.y / m_ScaleFactor);
            Camera cam = worldCamera;
            if (m_RenderMode == RenderMode.ScreenSpaceOverlay || cam == null)
            {
                rt.localRotation = Quaternion.identity;
                rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
                rt.localPosition = new Vector3(screen.x * 0.5f, screen.y * 0.5f, 0f);
                return;
            }
            Transform ct = cam.transform;
            float distance = planeDistance;
            float worldHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float scale = screen.y <= 0f ? 1f : worldHeight / screen.y * m_ScaleFactor;
            rt.rotation = ct.rotation;
            rt.localScale = new Vector3(scale, scale, scale);
            rt.position = ct.position + ct.forward * distance;
        }
    }
}
