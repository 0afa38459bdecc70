/*
 * Re-raises pointer enter, exit, down and up as inspector UnityEvents, ignoring them while an
 * attached Selectable is not interactable, and tracks hover and press state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meltetor.UI
{
	public class UIEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public UnityEvent onPointerEnter;
		public UnityEvent onPointerExit;
		public UnityEvent onPointerDown;
		public UnityEvent onPointerUp;

		private Selectable _selectable;

		private bool _hover;
		private bool _down;

		void Awake()
		{
			_selectable = GetComponent<Selectable>();
		}

		public void SetInteractable(bool state)
		{
			// While the pointer hovers or presses, the request is dropped rather than applied, so
			// interactable state cannot change mid-interaction.
			if (_down || _hover)
				return;

			if (_selectable != null)
			{
				if (_selectable.interactable != state)
					_selectable.interactable = state;
			}
		}

		public void OnPointerDown(PointerEventData data)
		{
			// Without a Selectable the events always pass through.
			if (_selectable == null || _selectable.interactable)
			{
				_down = true;
				onPointerDown.Invoke();
			}
		}

		public void OnPointerUp(PointerEventData data)
		{
			if (_selectable == null || _selectable.interactable)
			{
				_down = false;
				onPointerUp.Invoke();
			}
		}

		public void OnPointerEnter(PointerEventData data)
		{
			if (_selectable == null || _selectable.interactable)
			{
				_hover = true;
				onPointerEnter.Invoke();
			}
		}

		public void OnPointerExit(PointerEventData data)
		{
			if (_selectable == null || _selectable.interactable)
			{
				_hover = false;
				onPointerExit.Invoke();
			}
		}
	}
}
