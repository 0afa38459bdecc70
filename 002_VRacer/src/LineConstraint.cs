/*
 * Keeps a dragged point on the line through _position along _direction, working in the parent's
 * local space when a parent is set: Pick casts the mouse ray onto a plane that holds the line and
 * faces the camera as nearly as it can, then Apply projects the hit onto the line.
 */
using UnityEngine;

public class LineConstraint : IGizmoConstraint
{
    Transform _parent;
    Vector3 _position;
    Vector3 _direction;
    Vector3 _planeNormal;
    Vector3 _planePosition;

    public LineConstraint(Transform parent, Vector3 position, Vector3 direction)
    {
        _parent = parent;
        _position = position;
        _direction = direction;
    }

    public Vector3 Apply(Vector3 input)
    {
        return _position + Vector3.Dot(input - _position, _direction) * _direction;
    }

    public Vector3 Pick()
    {
        Ray lineRay = new Ray(_position, _direction);

        // search closest perpendicular plane to camera
		var cameraDirection = JMonoSingleton<GizmoDisplay>.Instance.Camera.transform.forward;
		if (_parent != null)
			cameraDirection = _parent.InverseTransformDirection(cameraDirection);
        Vector3 perpendicularTangent = Vector3.Cross(cameraDirection, lineRay.direction).normalized;
        // The tangent is perpendicular to both the view and the line, so this normal is
        // perpendicular to the line yet as close to the view direction as possible.
        _planeNormal = -Vector3.Cross(lineRay.direction, perpendicularTangent);
        _planePosition = lineRay.origin;

        Plane plane = new Plane(_planeNormal, _planePosition);

        float hit;
		Ray ray = JMonoSingleton<GizmoDisplay>.Instance.Camera.ScreenPointToRay(Input.mousePosition);
		if (_parent != null)
		{
			ray.origin = _parent.InverseTransformPoint( ray.origin);
			ray.direction = _parent.InverseTransformDirection(ray.direction);
		}

		plane.Raycast(ray, out hit);

        Vector3 worldHit = ray.GetPoint(hit);

        return Apply(worldHit);
    }

    public void DebugPlane()
    {
    }
}
