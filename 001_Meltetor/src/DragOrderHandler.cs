/*
 * Lets a list row be dragged to a new position. OnPointerDown records the press point and the
 * viewport height. OnBeginDrag puts an empty placeholder of the same height in the row's slot and
 * lifts the row out of the layout so it can move freely. OnDrag moves the row and shifts the
 * placeholder to the nearest slot. OnEndDrag drops the row where the placeholder is and reports
 * the signed index change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragOrderHandler : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Transform _thisItem;

    private int _originalIndex;

    private RectTransform _ghost;

    private float _verticalSize;

    private Vector3 _initialPosition;

    private float _viewportHeight;

    public Action<int> OnMoveInList;

    public int startListDiscard;

    public int endListDiscard;

    private Vector3 pressPosition;

    private void Start()
    {
        // The handler sits on a child of the row, so the row is its parent; the row's parent is
        // the layout container, and that container's parent is the space the row is dragged in.
        _thisItem = base.transform.parent;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The press point is stored in the container's parent space, which is the row's parent
        // once it is lifted out, so OnDrag can compare against it directly.
        pressPosition = _thisItem.transform.parent.parent.InverseTransformPoint(eventData.pointerPressRaycast.worldPosition);
        _viewportHeight = _thisItem.transform.parent.parent.GetComponent<RectTransform>().rect.height;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        float spacing = _thisItem.GetComponentInParent<VerticalLayoutGroup>().spacing;
        _originalIndex = _thisItem.GetSiblingIndex();
        _ghost = new GameObject("_ghost").AddComponent<RectTransform>();
        _ghost.transform.SetParent(_thisItem.parent);
        _ghost.transform.localPosition = _thisItem.localPosition;
        _ghost.transform.localRotation = _thisItem.localRotation;
        _ghost.transform.localScale = _thisItem.localScale;
        _verticalSize = _thisItem.GetComponent<RectTransform>().rect.height;
        // The placeholder keeps the row's height so the layout does not close the gap while
        // dragging.
        _ghost.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _verticalSize);
        _ghost.transform.SetSiblingIndex(_originalIndex);
        _thisItem.SetParent(_thisItem.parent.parent);
        _initialPosition = _thisItem.localPosition;
        // After this the value is one slot pitch; with height 40 and spacing 10, each 50 units of
        // drag moves one slot.
        _verticalSize += spacing;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector3 worldPosition = eventData.pointerCurrentRaycast.worldPosition;
        // A raycast that hits nothing gives a zero position, so the frame is skipped.
        if (worldPosition.sqrMagnitude == 0f)
        {
            return;
        }
        float offset = _thisItem.transform.parent.InverseTransformPoint(worldPosition).y - pressPosition.y;
        float targetY = _initialPosition.y + offset;
        // These clamps keep the row's y between 0 and minus the viewport height.
        if (targetY > 0f)
        {
            offset -= targetY;
        }
        if (targetY < 0f - _viewportHeight)
        {
            offset += (0f - _viewportHeight) - targetY;
        }
        _thisItem.localPosition = _initialPosition + offset * Vector3.up;
        // Upward drag lowers the index. From index 5 with pitch 50, an offset of 120 gives 5 - 2.4
        // = 2.6, which rounds to slot 3. The clamp keeps that many fixed rows at each end.
        _ghost.transform.SetSiblingIndex(Mathf.Clamp(Mathf.RoundToInt(_originalIndex - offset / _verticalSize), startListDiscard, _ghost.transform.parent.childCount - 1 - endListDiscard));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _thisItem.SetParent(_ghost.transform.parent);
        int siblingIndex = _ghost.transform.GetSiblingIndex();
        _thisItem.SetSiblingIndex(siblingIndex);
        // Destroy takes effect only at the end of the frame, so the placeholder is detached first
        // and drops out of the layout and child count at once.
        _ghost.transform.SetParent(null);
        UnityEngine.Object.Destroy(_ghost.gameObject);
        if (siblingIndex != _originalIndex)
        {
            // A negative value means the row moved up, for example -2 for two slots.
            OnMoveInList?.Invoke(siblingIndex - _originalIndex);
        }
    }
}
