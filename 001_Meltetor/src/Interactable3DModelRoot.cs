/*
 * Collects pointer and drag events forwarded by Interactable3DModel components on its child
 * colliders and rebroadcasts them, together with its own transform, to every registered
 * IInteractable3DModelConnector. Start puts an Interactable3DModel on each collider that lacks one
 * and clears the cached root of those that already have one, so they re-resolve it. It also tracks
 * hover from enter and exit, and turns UI raycasting off through UIMainController for the length
 * of a drag.
 */
using UnityEngine;
using Meltetor.UI.Interface;
using UnityEngine.EventSystems;

public class Interactable3DModelRoot : MonoBehaviour {
    public bool hovered;



    private event System.Action<Transform, PointerEventData> onBeginDrag;
    private event System.Action<Transform, PointerEventData> onDrag;
    private event System.Action<Transform, PointerEventData> onEndDrag;

    private event System.Action<Transform, PointerEventData> onPointerEnter, onPointerExit;
    private event System.Action<Transform, PointerEventData> onPointerDown, onPointerUp;

    void Start() {
        // This includes colliders on this object itself; inactive children are skipped because the
        // default overload is used.
        foreach (Collider c in GetComponentsInChildren<Collider>()) {
            if (!c.GetComponent<Interactable3DModel> ()) {
                c.gameObject.AddComponent<Interactable3DModel>();
            } else {
                c.gameObject.GetComponent<Interactable3DModel>().ResetRoot();
            }
        }
    }

    /// <summary>
    /// Subscribes each of the listener's seven handlers; adding the same listener twice makes it
    /// receive every event twice.
    /// </summary>
    public void AddListener(IInteractable3DModelConnector listener) {


        onBeginDrag += listener.OnBeginDrag;
        onDrag += listener.OnDrag;
        onEndDrag += listener.OnEndDrag;
        onPointerEnter += listener.OnPointerEnter;
        onPointerExit += listener.OnPointerExit;
        onPointerDown += listener.OnPointerDown;
        onPointerUp += listener.OnPointerUp;
    }

    /// <summary>
    /// Removes one subscription per handler; handlers that were never added are ignored.
    /// </summary>
    public void RemoveListener(IInteractable3DModelConnector listener) {


        onBeginDrag -= listener.OnBeginDrag;
        onDrag -= listener.OnDrag;
        onEndDrag -= listener.OnEndDrag;
        onPointerEnter -= listener.OnPointerEnter;
        onPointerExit -= listener.OnPointerExit;
        onPointerDown -= listener.OnPointerDown;
        onPointerUp -= listener.OnPointerUp;
    }

    public void ClearListeners() {
        onBeginDrag = null;
        onDrag = null;
        onEndDrag = null;
        onPointerEnter = null;
        onPointerExit = null;
        onPointerDown = null;
        onPointerUp = null;
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (onPointerDown != null) {
            onPointerDown (transform, eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (onPointerUp != null) {
            onPointerUp (transform, eventData);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        this.hovered = true;
        if (onPointerEnter != null) {
            onPointerEnter (transform, eventData);
        }
    }

    /// <summary>
    /// hovered is one flag for the whole model, set by whichever child reported last.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {
        this.hovered = false;
        if (onPointerExit != null) {
            onPointerExit (transform, eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // UI raycasting stays off from here until OnEndDrag switches it back on after its
        // listeners have run.
        UIMainController.Instance.uiRaycastEnabled.Value = false;

        if (onBeginDrag != null) {
            onBeginDrag(transform, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if (onDrag != null) {
            onDrag(transform, eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (onEndDrag != null) {
            onEndDrag(transform, eventData);
        }
        UIMainController.Instance.uiRaycastEnabled.Value = true;
    }
}
