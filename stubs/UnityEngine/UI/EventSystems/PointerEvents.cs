// Part of the stand-in for the Unity UI package's event system, written for this project: the
// pointer sequences shared by the input modules and the host's Click (hover enter/exit along the
// parent chain, press, release with click and drop, drag), in the order the engine sends them.
namespace UnityEngine.EventSystems
{
    internal static class PointerEvents
    {
        internal static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2) return t1.gameObject;
                }
            }
            return null;
        }

        /// <summary>Sends exit to the objects the pointer left and enter to those it now is over, up to their common parent.</summary>
        internal static void ExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject go in data.hovered.ToArray())
                {
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                }
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == newEnterTarget && newEnterTarget) return;
            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null)
            {
                for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                }
            }
        }

        /// <summary>The button goes down over currentOverGo.</summary>
        internal static void Press(EventSystem eventSystem, PointerEventData data, GameObject currentOverGo)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            // a press outside the selected object deselects it
            if (eventSystem != null)
            {
                GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
                if (selectHandler != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, data);
            }

            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
            GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (newPressed == null) newPressed = newClick;

            float time = Time.unscaledTime;
            if (newPressed == data.lastPress)
            {
                float diff = time - data.clickTime;
                data.clickCount = diff < 0.3f ? data.clickCount + 1 : 1;
            }
            else
            {
                data.clickCount = 1;
            }
            data.pointerPress = newPressed;
            data.rawPointerPress = currentOverGo;
            data.pointerClick = newClick;
            data.clickTime = time;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        /// <summary>The button comes up over currentOverGo: up, click if still over the pressed object, drop and end of drag.</summary>
        internal static void Release(PointerEventData data, GameObject currentOverGo)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            }
            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);
            }

            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;

            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.dragging = false;
            data.pointerDrag = null;
        }

        internal static bool ShouldStartDrag(Vector2 pressPos, Vector2 currentPos, float threshold, bool useDragThreshold)
        {
            if (!useDragThreshold) return true;
            return (pressPos - currentPos).sqrMagnitude >= threshold * threshold;
        }

        /// <summary>While the button is held and the pointer moves: begin drag past the threshold, then drag.</summary>
        internal static void Drag(EventSystem eventSystem, PointerEventData data)
        {
            // Unity also skips dragging while the cursor is locked; this stub has no such check.
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;
            // Unity reads the threshold from the event system; the fallback of 10 pixels when
            // there is none exists only in this stub.
            int threshold = eventSystem == null ? 10 : eventSystem.pixelDragThreshold;
            if (!data.dragging && ShouldStartDrag(data.pressPosition, data.position, threshold, data.useDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }
    }
}
