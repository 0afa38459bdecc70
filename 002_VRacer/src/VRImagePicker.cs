/*
 * Turns pointer presses and drags on an image into X and Y values between 0 and 1, and places a
 * cursor to match them every frame.
 */
using Meltetor;
using UnityEngine;
using UnityEngine.EventSystems;

public class VRImagePicker : MonoBehaviour, IPointerDownHandler, IDragHandler {
    public RectTransform image;
    public Transform cursor;

    public PropertyController<float> valueX = new PropertyController<float>();
    public PropertyController<float> valueY = new PropertyController<float>();

    private Vector3 _cursorPosition;

    private void LateUpdate() {
        cursor.localPosition = new Vector3(valueX.Value * image.rect.width, valueY.Value * image.rect.height, 0);
    }

    public void OnDrag(PointerEventData eventData) {
        MoveCursor(eventData);
    }

    public void OnPointerDown(PointerEventData eventData) {
        MoveCursor(eventData);
    }

    void MoveCursor(PointerEventData eventData) {
        // The point is measured from the image's pivot: with a width of 200, a hit 50 units right
        // of the pivot gives X 0.25, and points left of or below the pivot clamp to 0.
        var n = image.transform.InverseTransformPoint(eventData.pointerCurrentRaycast.worldPosition);
        valueX.Value = Mathf.Clamp01(n.x / image.rect.width);
        valueY.Value = Mathf.Clamp01(n.y / image.rect.height);
    }
}
