/*
 * Passes pointer and drag events received by a collider's object on to the outermost
 * Interactable3DModelRoot above it, so a model built from many colliders reports through one root.
 * The root is looked up lazily and cached. Press, release and enter are passed on only when the
 * current raycast hit is this exact object, while exit and the three drag events are passed on
 * whenever a root exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Meltetor.UI.Interface;

public class Interactable3DModel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

    [SerializeField]
    private Interactable3DModelRoot _root;
    /// <summary>
    /// A root assigned in the inspector is returned as is. Otherwise the search starts from the
    /// nearest root on this object or its ancestors and keeps climbing while a parent still has a
    /// root above it, so nested roots resolve to the topmost one. The result is null when there is
    /// none.
    /// </summary>
    public Interactable3DModelRoot Root {
        get {
            if (_root == null) {
                _root = GetComponentInParent<Interactable3DModelRoot> ();
                while (_root != null && _root.transform.parent != null && _root.transform.parent.GetComponentInParent<Interactable3DModelRoot>() != null) {
                    _root = _root.transform.parent.GetComponentInParent<Interactable3DModelRoot> ();
                }
            }
            return _root;
        }
    }

    /// <summary>
    /// Clears the cache so the next Root access searches the hierarchy again.
    /// </summary>
    public void ResetRoot() {
        _root = null;
    }

    #region IPointerDownHandler

    public void OnPointerDown(PointerEventData eventData) {
        // Unity's bool conversion treats a missing or destroyed root as false, so the event is
        // dropped.
        if (Root) {
            // only dispatch the press if we hit this particular collider/atom
            if(eventData.pointerCurrentRaycast.gameObject == gameObject) {

                Root.OnPointerDown(eventData);

            }
        }
    }

    #endregion

    #region IPointerUpHandler 

    public void OnPointerUp(PointerEventData eventData) {

        if (Root) {

            // only dispatch the click if we still hit this atom
            if(eventData.pointerCurrentRaycast.gameObject == gameObject) {

                Root.OnPointerUp(eventData);
            }
        }
    }

    #endregion

    #region IPointerEnterHandler

    public void OnPointerEnter(PointerEventData eventData) {

        if (Root) {

            if(eventData.pointerCurrentRaycast.gameObject == gameObject) {

                Root.OnPointerEnter(eventData);

            }
        }
    }

    #endregion

    #region IPointerExitHandler  

    public void OnPointerExit(PointerEventData eventData) {
        if (Root) {
            Root.OnPointerExit(eventData);
        }
    }

    #endregion

    #region IBeginDragHandler  

    public void OnBeginDrag(PointerEventData eventData) {

        if (Root) {

            Root.OnBeginDrag(eventData);
        }
    }

    #endregion

    #region IDragHandler  
    public void OnDrag(PointerEventData eventData) {

        if (Root) {

            Root.OnDrag(eventData);

        }
    }

    #endregion

    #region IEndDragHandler   

    public void OnEndDrag(PointerEventData eventData) {

        if (Root) {
            Root.OnEndDrag(eventData);
        }
    }

    #endregion
}
