/*
 * Shared drag logic for editor gizmos. Update, run each frame, starts a drag when the left button
 * goes down over the handle, moves the handle through the subclass's constraint while the mouse
 * moves, and ends the drag on release; RefreshVR feeds a given world point through the same hooks.
 * Subclasses supply SetHandlePosition, SetConstraint and PostConstraint, and listeners receive
 * drag start, end and moves, with positions in parent-local space when a parent is set.
 */
using System;
using UnityEngine;
using Object = System.Object;

public class BaseGizmo
{
	public bool active = true;

	public Color color;
	public Color colorHover;

	public Transform parent;
	public Vector3 position;

    protected Handle _handle = new Handle();
    protected Vector3 _mousePosition;
    public int helperIndex;

    protected IGizmoConstraint _constraint;

	public static Action<BaseGizmo> defaultOnBeginDrag;
	public static Action<BaseGizmo> defaultOnEndDrag;

	protected bool _drag;

	public Handle Handle { get { return _handle; } }

	public event Action<BaseGizmo, Vector3> OnDrag;
	public event Action<BaseGizmo> OnBeginDrag;
	public event Action<BaseGizmo> OnEndDrag;
	public event Action<BaseGizmo> OnRefresh;

	public bool Drag
	{
		get { return _drag; }
		set
		{
			// Events fire only on a real change, so setting the same value twice raises nothing.
			if(_drag != value)
			{
				_drag = value;
				if (_drag)
					OnBeginDrag?.Invoke(this);
				else
					OnEndDrag?.Invoke(this);
			}
		}
	}

	public void Init(bool callbacks)
	{
		// A zero alpha counts as unset and is replaced with the default green.
		if(color.a == 0)
		{
			color = new Color(0, 0.7f, 0);
		}
		if(colorHover.a == 0)
		{
			colorHover = new Color(0, 1, 0);
		}

		_handle.color = color;
		_handle.colorHover = colorHover;

		_handle.selected = false;

		// With callbacks off, only colours and selection are reset; the static default drag
		// handlers are not attached.
		if (!callbacks)
			return;

		if (defaultOnBeginDrag != null)
			OnBeginDrag += defaultOnBeginDrag;

		if (defaultOnEndDrag != null)
			OnEndDrag += defaultOnEndDrag;
	}

	public virtual void Draw()
	{
	}

	protected virtual void SetHandlePosition()
	{
	}

	protected virtual void SetConstraint()
	{
	}

	protected virtual void PostConstraint( Vector3 localHit)
	{
	}

    public bool Update(bool enabledStartDrag)
    {
        // The handle is re-placed only when idle, so during a drag the position set from the
        // constraint is kept.
        if (!Drag)
        {
				_handle.selected = false;
            SetHandlePosition();
        }

        Ray ray = JMonoSingleton<GizmoDisplay>.Instance.Camera.ScreenPointToRay(Input.mousePosition);
		if (!Drag && _handle.Picked2D(ray) && Input.GetMouseButtonDown(0) && enabledStartDrag)
        {
            _mousePosition = Input.mousePosition;
            _handle.selected = true;
            this.Drag = true;
            return true;
        }

        if (this.Drag && !Input.GetMouseButton(0))
        {
            this.Drag = false;
            return true;
        }

        if (Drag)
		{
			// Re-picks only when the mouse moved since the last pick; the result is in
			// parent-local space, which PostConstraint expects.
			if( (Input.mousePosition - _mousePosition).sqrMagnitude > Mathf.Epsilon)
			{
				_mousePosition = Input.mousePosition;
				SetConstraint();
				_handle.position = _constraint.Pick();

				PostConstraint(_handle.position);

				if(OnDrag != null)
				{
					OnDrag( this, parent != null ? parent.InverseTransformPoint( _handle.position) : _handle.position);
				}
				return true;
			}
		}

		return _drag;
	}

	public virtual void RefreshVR( Transform pointer, Vector3 worldPosition)
	{
		SetConstraint();

		PostConstraint(parent != null ? parent.InverseTransformPoint(worldPosition) : worldPosition);
		OnDrag?.Invoke(this, parent != null ? parent.InverseTransformPoint(_handle.position) : _handle.position);
	}

	public void NotifyRefresh()
	{
		OnRefresh?.Invoke(this);
	}
}
