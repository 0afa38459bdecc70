/*
 * Turns a hit point into an angle on an arc around position, where forward marks 0° and right
 * marks 90°, and puts the handle at that angle at Radius. PostConstraint runs ComputeHandleAngle
 * and then SetHandlePosition. Draw places the handle, draws the arc between minAngle and maxAngle,
 * and draws a line from the handle to the projected hit. With a parent, the local points and
 * directions are moved into world space.
 */
using UnityEngine;

[System.Serializable]

public class RotateGizmo : BaseGizmo
{
	public static float globalRadius = 20f;
	public float minAngle = 0;
	public float maxAngle = 360f;

	public Vector3 forward = Vector3.forward;
	public Vector3 right = Vector3.right;

	public float radius = 0;

	public float currentAngle = 0;

	public Vector3 projected;

	public RotateGizmo(Transform p)
	{
		parent = p;
	}

	/// <summary>
	/// A radius of zero or less falls back to the shared globalRadius.
	/// </summary>
	public float Radius => radius > 0 ? radius : globalRadius;

	public void ComputeHandleAngle(Vector3 hit)
	{
		Vector3 planeNormal = Vector3.Cross(right, forward);

		projected = hit - Vector3.Dot(hit - position, planeNormal) * planeNormal;

		// Acos gives 0 to 180 degrees from forward, with no side; the right-axis test below gives
		// it a sign, so a hit along right is 90 and one to the left is negative.
		float angle = Mathf.Acos(Vector3.Dot((projected - position).normalized, forward)) * 180 / Mathf.PI;

		if (Vector3.Dot(hit - position, right) < 0) angle = -angle;
		
		currentAngle = angle;

		// A range narrower than a full turn is clamped, and the angle is first wrapped toward the
		// nearer limit. For min 0, max 270 and -60: d1=60 and d2=30, so it becomes 300; then d1=30
		// and d2=60, so it stays and clamps to 270.
		if(maxAngle - minAngle < 360f)
        {
			while (currentAngle < minAngle)
			{
				float d1 = minAngle - currentAngle;
				float d2 = Mathf.Abs(maxAngle - (currentAngle + 360f));
				if (d1 > d2)
				{
					currentAngle += 360f;
				}
				else break;
			}
			while (currentAngle > maxAngle)
			{
				float d1 = currentAngle - maxAngle;
				float d2 = Mathf.Abs(minAngle - (currentAngle - 360f));
				if (d1 > d2)
				{
					currentAngle -= 360f;
				}
				else break;
			}
			
			if (currentAngle < minAngle) currentAngle = minAngle;
			if (currentAngle > maxAngle) currentAngle = maxAngle;
		}
	}

	protected override void SetHandlePosition() 
	{
		_handle.position = position + Radius * (Mathf.Cos(currentAngle * Mathf.Deg2Rad) * forward + Mathf.Sin(currentAngle * Mathf.Deg2Rad) * right);

		if (parent != null) _handle.position = parent.TransformPoint(_handle.position);
	}

	protected override void SetConstraint()
	{
		// The constraint is built only once, so later changes to the radius or the limits do not
		// reach it.
		if(_constraint == null)
			_constraint = new ArcConstraint(Radius, minAngle, maxAngle, parent, position, forward, right);
	}

	protected override void PostConstraint(Vector3 hit)
	{
		ComputeHandleAngle(hit);
		SetHandlePosition();
	}

	public override void Draw()
	{
        SetHandlePosition();

        if (parent != null)
        {
			// The arc radius is scaled only by the parent's x scale.
			GizmoDisplay.DrawArc(parent.TransformPoint(position), parent.TransformDirection(right), parent.TransformDirection(forward), Radius * parent.lossyScale.x, minAngle, maxAngle, 100, _handle.Color, true);

			if(projected.sqrMagnitude > 0)
				JMonoSingleton<GizmoDisplay>.Instance.DrawLine(_handle.position, parent.TransformPoint(projected), _handle.Color, false);
        }
        else
		{
			GizmoDisplay.DrawArc(position, right, forward, Radius, minAngle, maxAngle, 100, _handle.Color, true);
		}

		_handle.Draw();
	}
}
