/*
 * Base for VR UI buttons driven by EventSystem pointer events. Enter and exit track a hovered flag
 * and fire onHover and onHoverOff. Pointer-up in Default mode fires onClick if the pointer is
 * still over the button. All pointer handling is gated by rayCastTarget, which LockSelected
 * clears. A button whose mode is Global defers to the static globalMode shared by all buttons.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VRButtonBase : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public enum Mode
	{
		Global,
		Default,
		AutoPressOnHover,
		HoverAndClick
	}

	public Mode mode;

	public bool autoRepeat;

	public Button.ButtonClickedEvent onClick;

	public Button.ButtonClickedEvent onHover;

	public Button.ButtonClickedEvent onHoverOff;

	public float hoverTimeIn = 1f;

	public float hoverTimeOut = 0.2f;

	/// <summary>
	/// Shared by every button whose mode is Global, so changing it switches all of them at once.
	/// </summary>
	public static Mode globalMode = Mode.Default;

	public object data;

	public bool rayCastTarget = true;

	private float _hoverProgress = -1f;

	private bool _hovered;

	public event Action<float> onHoverChanged;

	protected float HoverProgress
	{
		get
		{
			return _hoverProgress;
		}
		set
		{
		}
	}

	/// <summary>
	/// Resolves Global to the shared globalMode; any other mode is used as set.
	/// </summary>
	protected Mode ActualMode
	{
		get
		{
			if (mode == Mode.Global)
			{
				return globalMode;
			}
			return mode;
		}
	}

	public bool Hovered => _hovered;

	private void OnEnable()
	{
		HoverProgress = 0f;
		_hovered = false;
	}

	private void OnDisable()
	{
		// A hovered button that is disabled still fires onHoverOff, so listeners get a matching
		// hover-off.
		if (_hovered)
		{
			onHoverOff.Invoke();
		}
		HoverProgress = 0f;
		_hovered = false;
	}

	public virtual void LockSelected(bool state)
	{
		// Locking makes the button ignore pointer events and reports 1 to onHoverChanged.
		// Unlocking restores pointer handling and reports 0.
		rayCastTarget = !state;
		if (onHoverChanged != null)
		{
			onHoverChanged(state ? 1 : 0);
		}
	}

	public virtual void InitSkin()
	{
	}

	public void Update()
	{
		// The step fills over hoverTimeIn seconds while hovered and drains over hoverTimeOut
		// seconds otherwise, using unscaled time. For example, with hoverTimeIn 1, a 0.1 s frame
		// adds 0.1. The result is clamped to 0–1.
		HoverProgress = Mathf.Clamp01(_hoverProgress + Time.unscaledDeltaTime / ((!_hovered) ? (0f - hoverTimeOut) : hoverTimeIn));
	}

	public virtual void OnPointerDown(PointerEventData data)
	{
	}

	public virtual void OnPointerUp(PointerEventData data)
	{
		// Pointer-up is ignored entirely while the button is locked.
		if (!rayCastTarget)
		{
			return;
		}
		switch (ActualMode)
		{
		// Default clicks only if the pointer is still over the button. AutoPressOnHover and
		// Global, which ActualMode never returns, do nothing here.
		case Mode.Default:
			HoverProgress = 1f;
			if (_hovered)
			{
				onClick.Invoke();
			}
			break;
		// HoverAndClick only assigns hover progress and invokes no event on pointer-up.
		case Mode.HoverAndClick:
			HoverProgress = 0.5f;
			HoverProgress = 1f;
			break;
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		// A locked button ignores enter and exit, so its hovered flag keeps the value it had
		// before locking.
		if (rayCastTarget)
		{
			_hovered = true;
			HoverProgress = 0f;
			onHover.Invoke();
		}
	}

	public void OnPointerExit(PointerEventData data)
	{
		if (rayCastTarget)
		{
			_hovered = false;
			onHoverOff.Invoke();
		}
	}
}
