// Part of the stand-in for the Unity UI, written for this project: the UI's hooks into the frame
// loop (screen canvases follow the screen each frame, statics are cleared when the host resets the
// engine) and the CanvasGroup rules the UI components share.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class UISystem
    {
        private static bool s_Hooked;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.OnReset += OnReset;
            Engine.OnUpdate += UpdateCanvases;
        }

        private static void OnReset()
        {
            Canvas.s_Canvases.Clear();
            BaseRaycaster.s_Raycasters.Clear();
            EventSystem.ResetAll();
            EngineHost.ResetPointer();
        }

        internal static Vector2 ScreenSize
        {
            get { return new Vector2(Screen.width, Screen.height); }
        }

        /// <summary>Live canvases in the order they were made.</summary>
        internal static List<Canvas> Canvases()
        {
            Canvas.s_Canvases.RemoveAll(c => c == null);
            return new List<Canvas>(Canvas.s_Canvases);
        }

        internal static void UpdateCanvases()
        {
            foreach (Canvas c in Canvases())
            {
                if (c.gameObject.activeInHierarchy) c.UpdateScreenLayout();
            }
        }

        /// <summary>The CanvasGroups from go up let its Selectables be interactable.</summary>
        internal static bool GroupsAllowInteraction(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        /// <summary>The CanvasGroups from go up let raycasts hit it.</summary>
        internal static bool GroupsBlockRaycasts(GameObject go)
        {
            bool ignoreParentGroups = false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    Canvas canvas = c as Canvas;
                    if (canvas != null && canvas.overrideSorting) stop = true;
                    CanvasGroup g = c as CanvasGroup;
                    if (g == null || !g.enabled) continue;
                    if (!ignoreParentGroups)
                    {
                        if (g.ignoreParentGroups) ignoreParentGroups = true;
                        if (!g.blocksRaycasts) return false;
                    }
                }
                if (stop) break;
            }
            return true;
        }

        /// <summary>The alpha the CanvasGroups from go up give it.</summary>
        internal static float GroupAlpha(GameObject go)
        {
            float alpha = 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    alpha *= g.alpha;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return alpha;
        }

        /// <summary>The nearest enabled Canvas from go up, or null.</summary>
        internal static Canvas NearestCanvas(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        /// <summary>Whether go is shown by canvases: it has one above it, and every canvas above it is enabled.</summary>
        internal static bool UnderEnabledCanvas(GameObject go)
        {
            bool any = false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (Canvas c in t.GetComponents<Canvas>())
                {
                    if (!c.enabled) return false;
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Whether the pointer reaches go: the raycaster of its canvas is there and enabled.</summary>
        internal static bool RaycasterEnabled(GameObject go)
        {
            EventSystems.BaseRaycaster raycaster = go.GetComponentInParent<EventSystems.BaseRaycaster>();
            return raycaster != null && raycaster.isActiveAndEnabled;
        }

        // ---- geometry ----

        /// <summary>The screen point of a world point, as seen by cam (null: a screen-overlay canvas, where world units are pixels).</summary>
        internal static Vector2 WorldToScreen(Camera cam, Vector3 world)
        {
            if (cam == null) return new Vector2(world.x, world.y);
            Vector3 p = cam.WorldToScreenPoint(world);
            return new Vector2(p.x, p.y);
        }

        /// <summary>Whether the screen point falls inside the rect of rt, as seen by cam.</summary>
        internal static bool RectContainsScreenPoint(RectTransform rt, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!ScreenPointToLocal(rt, screenPoint, cam, out local)) return false;
            return rt.rect.Contains(local);
        }

        /// <summary>The point in rt's local plane under the screen point.</summary>
        internal static bool ScreenPointToLocal(RectTransform rt, Vector2 screenPoint, Camera cam, out Vector2 local)
        {
            local = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldInPlane(rt, screenPoint, cam, out world)) return false;
            Vector3 l = rt.InverseTransformPoint(world);
            local = new Vector2(l.x, l.y);
            return true;
        }

        internal static bool ScreenPointToWorldInPlane(RectTransform rt, Vector2 screenPoint, Camera cam, out Vector3 world)
        {
            world = Vector3.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rt.rotation * Vector3.back, rt.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                // a plane seen edge-on, or behind the ray's origin
                if (cam != null) return false;
                enter = 0f;
            }
            world = ray.GetPoint(enter);
            return true;
        }
    }
}
