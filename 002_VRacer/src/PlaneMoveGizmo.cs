/*
 * A handle constrained to a plane with normal `normal`, which defaults to up, through `position`
 * in the parent's space. PostConstraint stores how far the projected hit lies from `position`, and
 * the handle is drawn at that offset, converted to world space when a parent exists. The
 * constraint is built only once, so changing `normal` afterwards has no effect.
 */
using System;
using UnityEngine;

using GizmoHandle = Handle;

[Serializable]
public class PlaneMoveGizmo : BaseGizmo
{
    public Vector3 normal;

    public PlaneMoveGizmo(Transform p)
    {
        parent = p;
        normal = Vector3.up;
    }

    protected override void SetHandlePosition()
    {
        _handle.position = position + _offset;
		if (parent != null)
		{
			_handle.position = parent.TransformPoint(_handle.position);
		}
    }

	protected override void SetConstraint()
	{
        if (_constraint == null)
        {
            _constraint = new PlaneConstraint(parent, position, normal);
        }
    }

    protected override void PostConstraint(Vector3 hit)
    {
        _offset = _constraint.Apply(hit) - position;

        SetHandlePosition();
    }

    public override void Draw()
    {
        SetHandlePosition( );
        _handle.Draw();
    }
	
	private Vector3 _offset = Vector3.zero;
}
