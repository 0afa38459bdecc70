/*
 * Makes a UI panel act like a desktop window: clicking raises it, dragging the top strip moves it,
 * and dragging an edge resizes it within minimumSize and maximumSize. OnBeginDrag picks the mode
 * and stores start position and size, OnDrag applies the pointer offset to those, and OnEndDrag
 * pulls it back on screen. Close hides or destroys it and raises OnClose, which BindToToggle uses
 * to keep a named toggle in step.
 */
using Meltetor.UI.Interface;
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class Window : UIBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
    {
        /// <summary>
        /// A zero maximum on an axis means no upper limit; OnDrag caps it at 100000.
        /// </summary>
        public Vector2 minimumSize;
        public Vector2 maximumSize;
        public int borderPixelDragResize = 4;
        public int topBorderPixelDrag = 20;

        private RectTransform _rect;
        private HorizontalDragDirection _currentHorizontalDrag;
        private VerticalDragDirection _currentVerticalDrag;
        private Vector3 _initialPosition;
        private Vector2 _initialSize;
        private bool _dragMoveWindow;
        private ToggleName _toggle;
        public bool destroyOnClose;

        public event System.Action OnClose;

        enum HorizontalDragDirection
        {
            None,
            Left,
            Right
        }

        enum VerticalDragDirection
        {
            None,
            Top,
            Bottom
        }

        protected override void Awake()
        {
            base.Awake();
            _rect = GetComponent<RectTransform>();
        }

        protected override void Start()
        {
            base.Start();
            UIMainController.LocalizeAllTextFields(gameObject);
            UIMainController.ForceInsideScreen(transform);
        }

        public void OnPointerDown(PointerEventData data)
        {
            // Last sibling draws on top, so the clicked window comes to the front.
            transform.SetAsLastSibling();
        }

        public void OnBeginDrag(PointerEventData data)
        {
            // Offsets are measured from transform.position, which the tests treat as the top-left
            // corner: x grows rightward and points below it have negative y.
            Vector2 pressPos = data.pointerPressRaycast.screenPosition - (Vector2)transform.position;

            _dragMoveWindow = false;
            if (-pressPos.y <= topBorderPixelDrag)
            {
                _dragMoveWindow = true;
            }

            if (_dragMoveWindow == false)
            {
                _currentHorizontalDrag = HorizontalDragDirection.None;
                // An axis is resizable only with no maximum or a maximum above its minimum. With a
                // 300×200 window, a press at offset (297, −198) is within 4 px of both the right
                // and bottom edges, so it resizes the corner.
                if (maximumSize.x == 0 || maximumSize.x - minimumSize.x > 0)
                {
                    if (pressPos.x <= borderPixelDragResize)
                    {
                        _currentHorizontalDrag = HorizontalDragDirection.Left;
                    }
                    // Checked after Left, so on a window no wider than twice the border Right
                    // wins.
                    if (_rect.sizeDelta.x - pressPos.x <= borderPixelDragResize)
                    {
                        _currentHorizontalDrag = HorizontalDragDirection.Right;
                    }
                }
                _currentVerticalDrag = VerticalDragDirection.None;
                if (maximumSize.y == 0 || maximumSize.y - minimumSize.y > 0)
                {
                    if (-pressPos.y <= borderPixelDragResize)
                    {
                        _currentVerticalDrag = VerticalDragDirection.Top;
                    }
                    if (_rect.sizeDelta.y + pressPos.y <= borderPixelDragResize)
                    {
                        _currentVerticalDrag = VerticalDragDirection.Bottom;
                    }
                }
            }

            _initialPosition = transform.position;
            _initialSize = _rect.sizeDelta;
        }

        public void OnDrag(PointerEventData data)
        {
            Vector2 diff = data.position - data.pressPosition;

            if (_dragMoveWindow)
            {
                transform.position = _initialPosition + (Vector3)diff;
                return;
            }

            if (_currentHorizontalDrag == HorizontalDragDirection.None && _currentVerticalDrag == VerticalDragDirection.None)
            {
                return;
            }

            if (_currentHorizontalDrag == HorizontalDragDirection.None) diff.x = 0;
            // Dragging the left edge leftward gives a negative x offset, so it is inverted to mean
            // growth; the bottom edge is inverted likewise because screen y grows upward.
            if (_currentHorizontalDrag == HorizontalDragDirection.Left) diff.x *= -1;

            if (_currentVerticalDrag == VerticalDragDirection.None) diff.y = 0;
            if (_currentVerticalDrag == VerticalDragDirection.Bottom) diff.y *= -1;

            _rect.sizeDelta = new Vector2(Mathf.Clamp(_initialSize.x + diff.x, minimumSize.x, maximumSize.x > 0 ? maximumSize.x : 100000),
                Mathf.Clamp(_initialSize.y + diff.y, minimumSize.y, maximumSize.y > 0 ? maximumSize.y : 100000));

            // Using the clamped size, not the raw offset, keeps the opposite edge fixed: dragging
            // the left edge 40 px left widens 300 to 340 and moves the window 40 px left; once the
            // minimum stops shrinking, the window stops moving too.
            Vector2 diffApplied = _rect.sizeDelta - _initialSize;
            transform.position = _initialPosition + new Vector3(_currentHorizontalDrag == HorizontalDragDirection.Left ? -diffApplied.x : 0,
                _currentVerticalDrag == VerticalDragDirection.Top ? diffApplied.y : 0);
        }

        public void OnEndDrag(PointerEventData data)
        {
            UIMainController.ForceInsideScreen(transform);
        }

        private void OnToggleChanged(ToggleName toggle, bool state)
        {
            // Only switching this window's own toggle off closes it.
            if (toggle == _toggle)
            {
                if (!state)
                    Close();
            }
        }

        public void BindToToggle(ToggleName toggle)
        {
            _toggle = toggle;

            // Bound windows are destroyed when closed; OnClose drops the toggle subscription and
            // switches the toggle off.
            destroyOnClose = true;
            UIMainController.Instance.OnToggleChanged += OnToggleChanged;
            OnClose += () =>
            {
                UIMainController.Instance.OnToggleChanged -= OnToggleChanged;
                UIMainController.Instance.TriggerToggle(_toggle, false);
            };
        }

        public void Close()
        {
            if (destroyOnClose)
            {
                Destroy(gameObject);
                if (OnClose != null) OnClose();
            }
            else
            {
                gameObject.SetActive(false);
                if (OnClose != null) OnClose();
            }
        }

        protected override void OnDestroy()
        {
            // OnClose is raised here as well, so listeners also hear of destruction by any other
            // path.
            if (OnClose != null)
            {
                OnClose.Invoke();
            }
            base.OnDestroy();
        }
    }
}
