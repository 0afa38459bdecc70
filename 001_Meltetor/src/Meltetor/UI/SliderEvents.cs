/*
 * Forwards EventSystem drag start and drag end on this object to two inspector UnityEvents, and
 * holds both back while an attached Selectable is not interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class SliderEvents : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public UnityEngine.Events.UnityEvent onBeginDrag;
        public UnityEngine.Events.UnityEvent onEndDrag;

        private Selectable _selectable;

        void Awake()
        {
            _selectable = GetComponent<Selectable>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // With no Selectable on the object, the events always fire.
            if (_selectable == null || _selectable.interactable)
            {
                onBeginDrag.Invoke();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_selectable == null || _selectable.interactable)
            {
                onEndDrag.Invoke();
            }
        }
    }
}
