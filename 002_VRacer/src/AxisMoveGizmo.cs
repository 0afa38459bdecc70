/*
 * Gizmo whose handle slides along a line through position in direction, in the parent's local
 * space when a parent is set: dragging turns the picked point into a distance along that line, and
 * drawing places the handle in world space from it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class AxisMoveGizmo : BaseGizmo
{
	public float gizmoLineLength;

    public Vector3 direction;
	public float distance = 1;

	public AxisMoveGizmo( Transform p)
	{
		parent = p;
	}

    protected override void SetHandlePosition()
    {
		_handle.position = position + distance * direction;
		if (parent != null)
			_handle.position = parent.TransformPoint(_handle.position);
    }

	protected override void SetConstraint()
	{
		if(_constraint == null)
			_constraint = new LineConstraint( parent, position, direction);
	}

	protected override void PostConstraint(Vector3 hit)
	{
		// Signed projection of the hit onto direction; with position (0,0,0), direction (1,0,0)
		// and hit (3,2,0) it gives 3.
		distance = Vector3.Dot( hit - position, direction);

		SetHandlePosition();
	}

	public override void Draw()
	{
		SetHandlePosition();

		GizmoDisplay.Instance.DrawLine(parent != null ? parent.TransformPoint( position) : position, _handle.position, _handle.Color, true);

		_handle.Draw();

		if(gizmoLineLength > 0)
		{
			Vector3 tangent = Vector3.Cross(direction, GizmoDisplay.Instance.Camera.transform.forward);
			GizmoDisplay.Instance.DrawLine( position - tangent * gizmoLineLength, position + tangent * gizmoLineLength, _handle.Color, true);
		}
	}
}
