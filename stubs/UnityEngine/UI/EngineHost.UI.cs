// The host's part of the UI stand-in, written for this project and called only by start/ and the
// tests: a pointer click on a UI object by its path (siblings of one name told apart by "#n"),
// delivered as the event system delivers one, a drag of a slider to a value, and a text dump of the
// UI on screen.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static PointerEventData s_HostPointer;
        private static EventSystem s_HostPointerSystem;

        internal static void ResetPointer()
        {
            s_HostPointer = null;
            s_HostPointerSystem = null;
        }

        /// <summary>The names from the root to go, joined with '/'; where siblings share a name (as
        /// the copies Instantiate makes do), each gets "#n" after it, n counting from 1 in sibling order.</summary>
        private static string PathOf(GameObject go)
        {
            if (go == null) return "";
            List<string> names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent) names.Add(NameInParent(t));
            names.Reverse();
            return string.Join("/", names);
        }

        private static string NameInParent(Transform t)
        {
            if (t.parent == null) return t.name;
            List<Transform> same = t.parent.m_Children.Where(c => c.name == t.name).ToList();
            return same.Count < 2 ? t.name : t.name + "#" + (same.IndexOf(t) + 1);
        }

        /// <summary>The active object at that full path, or else the only one whose path ends with it.</summary>
        private static GameObject FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Trim('/');
            List<GameObject> active = Engine.LiveGameObjects().Where(g => g.activeInHierarchy).ToList();
            GameObject exact = active.FirstOrDefault(g => PathOf(g) == path);
            if (exact != null) return exact;
            List<GameObject> ends = active.Where(g => PathOf(g).EndsWith("/" + path)).ToList();
            if (ends.Count == 1) return ends[0];
            if (ends.Count > 1) Debug.LogWarning("EngineHost.Click: '" + path + "' matches " + ends.Count + " objects: " + string.Join(", ", ends.Select(PathOf)));
            return null;
        }

        /// <summary>
        /// A left click of the pointer on the active UI object at path (a full path, or the end of
        /// exactly one): pointer enter (moving the hover from the last clicked object), down, up and
        /// click, each to the first handler up the parent chain from the object hit (the last child
        /// stretched over it that is a raycast target, such as a lock's overlay, else the object
        /// itself), with the selection changed as a press
        /// changes it. False if there is no such object, it is not under enabled canvases, or a
        /// CanvasGroup above it stops raycasts or interaction, or its canvas's raycaster is off, or
        /// no event system is current (none is enabled) to deliver it.
        /// </summary>
        public static bool Click(string path)
        {
            UISystem.UpdateCanvases();
            GameObject go = FindByPath(path);
            if (go == null) return false;
            if (!UISystem.UnderEnabledCanvas(go)) return false;
            if (!UISystem.GroupsBlockRaycasts(go) || !UISystem.GroupsAllowInteraction(go)) return false;
            if (!UISystem.RaycasterEnabled(go)) return false;

            EventSystem es = EventSystem.current;
            if (es == null) return false;
            if (s_HostPointer == null || s_HostPointerSystem != es)
            {
                if (s_HostPointer != null) PointerEvents.ExitAndEnter(s_HostPointer, null);
                s_HostPointer = new PointerEventData(es) { pointerId = -1 };
                s_HostPointerSystem = es;
            }
            PointerEventData data = s_HostPointer;
            data.Reset();
            data.button = PointerEventData.InputButton.Left;

            BaseRaycaster module = go.GetComponentInParent<BaseRaycaster>();
            Camera cam = module != null ? module.eventCamera : null;
            RectTransform rt = go.transform as RectTransform;
            Vector3 world = go.transform.position;
            if (rt != null)
            {
                Rect r = rt.rect;
                world = rt.TransformPoint(new Vector3(r.center.x, r.center.y, 0f));
            }
            Vector2 position = UISystem.WorldToScreen(cam, world);
            data.delta = position - data.position;
            data.position = position;
            data.scrollDelta = Vector2.zero;

            foreach (Transform child in go.transform.m_Children)
            {
                RectTransform over = child as RectTransform;
                Graphic cover = child.GetComponent<Graphic>();
                if (over != null && over.anchorMin == Vector2.zero && over.anchorMax == Vector2.one && cover != null && cover.IsActive() && cover.raycastTarget) go = child.gameObject;
            }
            Graphic graphic = go.GetComponent<Graphic>();
            Canvas canvas = UISystem.NearestCanvas(go);
            data.pointerCurrentRaycast = new RaycastResult
            {
                gameObject = go,
                module = module,
                distance = cam != null ? Vector3.Distance(cam.transform.position, world) : 0f,
                screenPosition = position,
                worldPosition = world,
                worldNormal = -go.transform.forward,
                depth = graphic != null ? Mathf.Max(0, graphic.depth) : 0,
                sortingLayer = canvas != null ? canvas.effectiveSortingLayer : 0,
                sortingOrder = canvas != null ? canvas.effectiveSortingOrder : 0
            };

            PointerEvents.ExitAndEnter(data, go);
            PointerEvents.Press(es, data, go);
            PointerEvents.Release(data, go);
            return true;
        }

        /// <summary>
        /// Runs a frame in whose Update phase, after the behaviours' Update, the pointer clicks the
        /// object at path (as Click does), where the event system delivers input: what the click
        /// turns on starts before LateUpdate and updates from the next frame. False if there was
        /// nothing to click.
        /// </summary>
        public static bool ClickInFrame(string path)
        {
            bool clicked = false;
            System.Action click = null;
            click = () =>
            {
                Engine.OnUpdate -= click;
                clicked = Click(path);
            };
            Engine.OnUpdate += click;
            Frame();
            return clicked;
        }

        /// <summary>
        /// The pointer drags the slider at path (as Click finds it) to value: false if there is no
        /// slider there that a click would reach.
        /// </summary>
        public static bool Slide(string path, float value)
        {
            UISystem.UpdateCanvases();
            GameObject go = FindByPath(path);
            Slider slider = go != null ? go.GetComponent<Slider>() : null;
            if (slider == null || !slider.IsActive() || !slider.IsInteractable() || !UISystem.UnderEnabledCanvas(go)) return false;
            if (!UISystem.GroupsBlockRaycasts(go) || !UISystem.GroupsAllowInteraction(go) || !UISystem.RaycasterEnabled(go)) return false;
            slider.value = value;
            return true;
        }

        /// <summary>
        /// What the UI shows: for each active, enabled root canvas (by sorting order, then in the
        /// order made), one line per active control or non-empty text under it, e.g.
        /// <c>Canvas/Menu/PlayButton [Button] "Play"</c>, <c>Canvas/Menu/Music [Toggle] on "Music"</c>,
        /// <c>Canvas/Menu/Volume [Slider] 0.5</c>, <c>Canvas/Title [Text] "Hello"</c>, and a partly filled
        /// image as a bar, <c>Canvas/Stat/Bar [Bar] 0.4</c>, and a camera's view shown by a raw image
        /// with its size, <c>Canvas/View [View] 540x1080</c>. A control's label is
        /// the first text inside it; texts inside a control get no line of their own (its bars and views do). Controls that a
        /// click would not reach or that are not interactable are marked " (disabled)". Subtrees under
        /// a disabled canvas or faded to alpha 0 by CanvasGroups are not shown.
        /// </summary>
        public static string Screen()
        {
            UISystem.UpdateCanvases();
            StringBuilder sb = new StringBuilder();
            List<Canvas> roots = UISystem.Canvases()
                .Where(c => !c.gameObject.m_IsAsset && c.isActiveAndEnabled && !HasCanvasAbove(c))
                .OrderBy(c => c.sortingOrder)
                .ToList();
            foreach (Canvas root in roots) DumpObject(root.gameObject, false, sb);
            return sb.ToString();
        }

        private static bool HasCanvasAbove(Canvas canvas)
        {
            for (Transform t = canvas.transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null) return true;
            }
            return false;
        }

        private static void DumpObject(GameObject go, bool insideControl, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            foreach (Canvas c in go.GetComponents<Canvas>())
            {
                if (!c.enabled) return;
            }
            if (UISystem.GroupAlpha(go) <= 0f) return;

            Selectable control = ControlOf(go);
            if (control != null)
            {
                sb.Append(PathOf(go)).Append(" [").Append(KindOf(control)).Append(']').Append(ValueOf(control));
                bool usable = control.IsActive() && control.IsInteractable() && UISystem.GroupsBlockRaycasts(go) && UISystem.RaycasterEnabled(go);
                if (!usable) sb.Append(" (disabled)");
                sb.Append('\n');
                insideControl = true;
            }
            else
            {
                string text = insideControl ? null : TextOf(go);
                if (text != null) sb.Append(PathOf(go)).Append(" [Text] ").Append(Quote(text)).Append('\n');
                Image bar = go.GetComponent<Image>();
                if (bar != null && bar.enabled && bar.fillAmount < 1f) sb.Append(PathOf(go)).Append(" [Bar] ").Append(bar.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
                RawImage view = go.GetComponent<RawImage>();
                if (view != null && view.enabled && view.texture is RenderTexture) sb.Append(PathOf(go)).Append(" [View] ").Append(view.texture.width).Append('x').Append(view.texture.height).Append('\n');
            }
            foreach (Transform child in go.transform.m_Children.ToList()) DumpObject(child.gameObject, insideControl, sb);
        }

        private static Selectable ControlOf(GameObject go)
        {
            foreach (Selectable s in go.GetComponents<Selectable>())
            {
                if (s is Button || s is Toggle || s is Slider || s is Dropdown || s is TMP_InputField) return s;
            }
            return null;
        }

        private static string KindOf(Selectable control)
        {
            if (control is Button) return "Button";
            if (control is Toggle) return "Toggle";
            if (control is Slider) return "Slider";
            if (control is Dropdown) return "Dropdown";
            return "InputField";
        }

        private static string ValueOf(Selectable control)
        {
            string label = LabelOf(control.gameObject);
            string labelPart = label == null ? "" : " " + Quote(label);
            if (control is Toggle) return (((Toggle)control).isOn ? " on" : " off") + labelPart;
            if (control is Slider) return " " + ((Slider)control).value.ToString("0.###", CultureInfo.InvariantCulture) + labelPart;
            if (control is Dropdown)
            {
                Dropdown d = (Dropdown)control;
                string caption = d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : null;
                return " " + d.value + (caption != null ? " " + Quote(caption) : labelPart);
            }
            if (control is TMP_InputField) return " " + Quote(((TMP_InputField)control).text);
            return labelPart;
        }

        /// <summary>The text of the first shown, non-empty text at or under go.</summary>
        private static string LabelOf(GameObject go)
        {
            string own = TextOf(go);
            if (own != null) return own;
            foreach (Transform child in go.transform.m_Children.ToList())
            {
                if (!child.gameObject.activeInHierarchy) continue;
                string t = LabelOf(child.gameObject);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>The text go shows, or null if it shows none.</summary>
        private static string TextOf(GameObject go)
        {
            foreach (Graphic g in go.GetComponents<Graphic>())
            {
                if (!g.enabled) continue;
                string s = g is Text ? ((Text)g).text : g is TMP_Text ? ((TMP_Text)g).text : null;
                if (!string.IsNullOrEmpty(s)) return s;
            }
            return null;
        }

        private static string Quote(string s)
        {
            return "\"" + s.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n") + "\"";
        }
    }
}
