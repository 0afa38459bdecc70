using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meltetor.VR
{
    /// <summary>
    /// Input module for VR: casts the forward ray of rayTransform against the graphics of every
    /// GraphicRaycaster canvas and sends hover, press, click and drag events to what it hits. A
    /// press comes from joyPadClickButton going down or from forcePress; a release from the
    /// button going up or from forceRelease. The force flags are cleared once processed.
    /// </summary>
    public class VRInputModule : BaseInputModule
    {
        /// <summary>
        /// The pointer whose forward ray selects UI; null points at nothing.
        /// </summary>
        public Transform rayTransform;
        /// <summary>
        /// The button that clicks; None leaves clicking to forcePress and forceRelease.
        /// </summary>
        public VRInput.Button joyPadClickButton = VRInput.Button.None;
        /// <summary>
        /// Set to press once at the next Process.
        /// </summary>
        public bool forcePress = false;
        /// <summary>
        /// Set to release once at the next Process.
        /// </summary>
        public bool forceRelease = false;

        PointerEventData _pointer;
        bool _pressed = false;
        bool _buttonWasDown = false;
        bool _hit = false;
        Vector3 _hitPosition;
        Vector2 _lastPosition;
        bool _hasLastPosition = false;

        /// <summary>
        /// True while the ray is on a UI graphic.
        /// </summary>
        public bool Hit => _hit;

        /// <summary>
        /// Where the ray last met the UI; while a press is held and the ray slides off, the point
        /// on the pressed canvas plane.
        /// </summary>
        public Vector3 HitPosition => _hitPosition;

        public override bool IsPointerOverGameObject(int pointerId)
        {
            return _pointer != null && _pointer.pointerEnter != null;
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            if (_pointer != null)
            {
                if (_pressed)
                {
                    ReleasePointer(_pointer, null);
                }
                HandlePointerExitAndEnter(_pointer, null);
            }
            _pressed = false;
            _hit = false;
        }

        public override void Process()
        {
            if (eventSystem.currentSelectedGameObject != null)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
            }

            if (_pointer == null)
            {
                _pointer = new PointerEventData(eventSystem);
                _pointer.pointerId = -1;
            }
            PointerEventData data = _pointer;
            data.Reset();
            data.button = PointerEventData.InputButton.Left;
            data.scrollDelta = Vector2.zero;

            bool hasRay = rayTransform != null && rayTransform.gameObject.activeInHierarchy;
            Ray ray = hasRay ? new Ray(rayTransform.position, rayTransform.forward) : new Ray();

            m_RaycastResultCache.Clear();
            if (hasRay)
            {
                RaycastGraphics(ray, m_RaycastResultCache);
            }
            RaycastResult first = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            data.pointerCurrentRaycast = first;
            GameObject currentOverGo = first.gameObject;
            _hit = currentOverGo != null;

            Vector2 position = _hasLastPosition ? _lastPosition : Vector2.zero;
            if (_hit)
            {
                _hitPosition = first.worldPosition;
                position = first.screenPosition;
            }
            else if (hasRay && _pressed && data.pointerPressRaycast.isValid)
            {
                // Dragging off the graphics keeps following the ray on the pressed canvas.
                RaycastResult press = data.pointerPressRaycast;
                Plane plane = new Plane(press.worldNormal, press.worldPosition);
                float enter;
                if (plane.Raycast(ray, out enter))
                {
                    _hitPosition = ray.GetPoint(enter);
                    position = ScreenPoint(press.module.eventCamera, _hitPosition);
                }
            }
            data.delta = _hasLastPosition ? position - _lastPosition : Vector2.zero;
            data.position = position;
            _lastPosition = position;
            _hasLastPosition = true;

            bool buttonDown = false;
            if (joyPadClickButton != VRInput.Button.None)
            {
                VRTrigger trigger = VRInput.GetTrigger(joyPadClickButton);
                buttonDown = trigger != null && trigger.IsDown();
            }
            bool pressNow = forcePress || (buttonDown && !_buttonWasDown);
            bool releaseNow = forceRelease || (!buttonDown && _buttonWasDown);
            _buttonWasDown = buttonDown;
            forcePress = false;
            forceRelease = false;

            if (pressNow && !_pressed)
            {
                _pressed = true;
                PressPointer(data, currentOverGo);
            }
            if (releaseNow && _pressed)
            {
                _pressed = false;
                ReleasePointer(data, currentOverGo);
            }

            HandlePointerExitAndEnter(data, currentOverGo);
            if (_pressed)
            {
                DragPointer(data);
            }
        }

        /// <summary>
        /// Graphics under the ray, front-most first: canvases by sorting layer and order, then by
        /// distance along the ray; within one canvas tree the graphic drawn last wins.
        /// </summary>
        void RaycastGraphics(Ray ray, List<RaycastResult> results)
        {
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                if (!raycaster.IsActive())
                {
                    continue;
                }
                Canvas canvas = raycaster.GetComponent<Canvas>();
                if (canvas == null || !canvas.enabled)
                {
                    continue;
                }
                Canvas root = canvas.rootCanvas;
                // A screen overlay canvas has no place in the world for a ray to meet.
                if (root.renderMode == RenderMode.ScreenSpaceOverlay || (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera == null))
                {
                    continue;
                }
                Camera cam = raycaster.eventCamera;
                int sortingOrder = canvas.overrideSorting || canvas.isRootCanvas ? canvas.sortingOrder : root.sortingOrder;
                int sortingLayer = canvas.overrideSorting || canvas.isRootCanvas ? canvas.sortingLayerID : root.sortingLayerID;

                foreach (Graphic g in canvas.GetComponentsInChildren<Graphic>())
                {
                    if (g.canvas != canvas || !g.raycastTarget || g.canvasRenderer.cull)
                    {
                        continue;
                    }
                    int depth = g.depth;
                    if (depth == -1)
                    {
                        continue;
                    }
                    Vector3 forward = g.transform.forward;
                    float denom = Vector3.Dot(forward, ray.direction);
                    // Edge-on graphics are missed, and reversed ones skipped when the raycaster
                    // ignores them.
                    if (Mathf.Approximately(denom, 0f) || (raycaster.ignoreReversedGraphics && denom < 0f))
                    {
                        continue;
                    }
                    float distance = Vector3.Dot(forward, g.transform.position - ray.origin) / denom;
                    if (distance < 0f)
                    {
                        continue;
                    }
                    Vector3 worldPosition = ray.GetPoint(distance);
                    Vector3 local = g.rectTransform.InverseTransformPoint(worldPosition);
                    if (!g.rectTransform.rect.Contains(new Vector2(local.x, local.y)))
                    {
                        continue;
                    }
                    Vector2 screenPosition = ScreenPoint(cam, worldPosition);
                    if (!g.Raycast(screenPosition, cam))
                    {
                        continue;
                    }
                    results.Add(new RaycastResult
                    {
                        gameObject = g.gameObject,
                        module = raycaster,
                        distance = distance,
                        screenPosition = screenPosition,
                        index = results.Count,
                        depth = depth,
                        sortingLayer = sortingLayer,
                        sortingOrder = sortingOrder,
                        worldPosition = worldPosition,
                        worldNormal = -forward
                    });
                }
            }
            results.Sort(CompareHits);
        }

        static int CompareHits(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.sortingLayer != rhs.sortingLayer)
            {
                return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            }
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.depth != rhs.depth && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
            {
                return rhs.depth.CompareTo(lhs.depth);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }

        /// <summary>
        /// The screen point of a world point for the UI's event camera, so that elements that work
        /// in screen space (sliders, scroll views) see a consistent pointer; without a camera,
        /// world units are used as pixels.
        /// </summary>
        static Vector2 ScreenPoint(Camera cam, Vector3 world)
        {
            if (cam == null)
            {
                return new Vector2(world.x, world.y);
            }
            Vector3 p = cam.WorldToScreenPoint(world);
            return new Vector2(p.x, p.y);
        }

        void PressPointer(PointerEventData data, GameObject currentOverGo)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            // Pressing anywhere but the selected object deselects it.
            GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandler != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }

            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
            GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (newPressed == null)
            {
                newPressed = newClick;
            }

            float time = Time.unscaledTime;
            if (newPressed == data.lastPress && time - data.clickTime < 0.3f)
            {
                data.clickCount++;
            }
            else
            {
                data.clickCount = 1;
            }
            data.clickTime = time;

            data.pointerPress = newPressed;
            data.rawPointerPress = currentOverGo;
            data.pointerClick = newClick;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            if (data.pointerDrag != null)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
        }

        void ReleasePointer(PointerEventData data, GameObject currentOverGo)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            }
            else if (data.pointerDrag != null && data.dragging)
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

            // The hover is rebuilt so the object under the ray gets a fresh enter after a drag.
            if (currentOverGo != data.pointerEnter)
            {
                HandlePointerExitAndEnter(data, null);
                HandlePointerExitAndEnter(data, currentOverGo);
            }
        }

        void DragPointer(PointerEventData data)
        {
            if (data.pointerDrag == null || !data.IsPointerMoving())
            {
                return;
            }
            if (!data.dragging)
            {
                float threshold = eventSystem.pixelDragThreshold;
                if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (data.dragging)
            {
                // Once dragging, the pressed object no longer gets a click.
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
