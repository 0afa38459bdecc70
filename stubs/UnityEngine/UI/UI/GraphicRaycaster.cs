// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI package), written for this project: finds
// the raycast-target graphics of its canvas under a screen point (the graphic's rect, seen through
// the event camera; on a screen-overlay canvas world units are pixels), front-most first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Unity's GraphicRaycaster also has blockingObjects and blockingMask, which let 2D or 3D
        /// colliders in front stop a hit when set. This stub has neither, so physics never blocks a
        /// graphic.
        /// </summary>
        [SerializeField] private bool m_IgnoreReversedGraphics = true;

        private Canvas m_Canvas;

        public bool ignoreReversedGraphics
        {
            get { return m_IgnoreReversedGraphics; }
            set { m_IgnoreReversedGraphics = value; }
        }

        private Canvas canvas
        {
            get
            {
                if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
                return m_Canvas;
            }
        }

        internal override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                if (c != null && c.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay) return c.effectiveSortingOrder;
                return base.sortOrderPriority;
            }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.isScreenOverlay) return null;
                Camera cam = c.rootCanvas.worldCamera;
                // A screen-space-camera canvas with no camera set falls back to Camera.main here.
                // Unity returns null for such a canvas and treats it like an overlay, using
                // Camera.main only for world-space canvases.
                return cam != null ? cam : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.enabled) return;
            Camera cam = eventCamera;
            Vector2 pointerPosition = eventData.position;
            bool overlay = c.isScreenOverlay;

            List<(Graphic graphic, int depth)> hits = new List<(Graphic, int)>();
            int drawIndex = 0;
            foreach (Graphic g in c.rootCanvas.GetComponentsInChildren<Graphic>())
            {
                if (!g.IsActive()) continue;
                int depth = drawIndex++;
                if (UISystem.NearestCanvas(g.gameObject) != c) continue;
                if (!g.raycastTarget || g.canvasRenderer.cull) continue;
                if (!UISystem.RectContainsScreenPoint(g.rectTransform, pointerPosition, cam)) continue;
                if (g.Raycast(pointerPosition, cam)) hits.Add((g, depth));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));

            Ray ray = cam == null ? new Ray(new Vector3(pointerPosition.x, pointerPosition.y, -100f), Vector3.forward) : cam.ScreenPointToRay(pointerPosition);
            foreach (var hit in hits)
            {
                Transform t = hit.graphic.transform;
                Vector3 forward = t.forward;
                if (m_IgnoreReversedGraphics)
                {
                    bool facing = cam == null ? Vector3.Dot(Vector3.forward, forward) > 0f : Vector3.Dot(t.position - cam.transform.position, forward) >= 0f;
                    if (!facing) continue;
                }
                float distance = 0f;
                Vector3 worldPosition;
                if (cam == null || overlay)
                {
                    UISystem.ScreenPointToWorldInPlane(hit.graphic.rectTransform, pointerPosition, cam, out worldPosition);
                }
                else
                {
                    float denom = Vector3.Dot(forward, ray.direction);
                    if (Mathf.Approximately(denom, 0f)) continue;
                    distance = Vector3.Dot(forward, t.position - ray.origin) / denom;
                    if (distance < 0f) continue;
                    worldPosition = ray.origin + ray.direction * distance;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.graphic.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = pointerPosition,
                    index = resultAppendList.Count,
                    depth = hit.depth,
                    sortingLayer = c.effectiveSortingLayer,
                    sortingOrder = c.effectiveSortingOrder,
                    worldPosition = worldPosition,
                    worldNormal = -forward
                });
            }
        }
    }
}
