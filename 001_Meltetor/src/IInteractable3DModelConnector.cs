/*
 * Pointer and drag callbacks for an interactive 3D model. Each one receives the Transform the
 * event concerns and Unity's PointerEventData for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IInteractable3DModelConnector {

    void OnPointerDown(Transform target, PointerEventData eventData);
    void OnPointerUp(Transform target, PointerEventData eventData);
    void OnPointerEnter(Transform target, PointerEventData eventData);
    void OnPointerExit(Transform target, PointerEventData eventData);
    void OnBeginDrag(Transform target, PointerEventData data);
    void OnDrag(Transform target, PointerEventData data);
    void OnEndDrag(Transform target, PointerEventData data);


}
