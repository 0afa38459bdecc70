/*
 * Keeps a dragged point on the plane through _position with normal _normal, in parent-local space
 * when a parent is set: Pick hits the mouse ray on that plane.
 */
using UnityEngine;

public class PlaneConstraint : IGizmoConstraint
{
    Transform _parent;
    Vector3 _position;
    Vector3 _normal;

    public PlaneConstraint(Transform parent, Vector3 position, Vector3 normal)
    {
        _parent = parent;
        _position = position;
        _normal = normal;
    }

    public Vector3 Apply(Vector3 input)
    {
        // Removes the offset along the normal: normal (0, 1, 0) at the origin turns (3, 4, 5) into
        // (3, 0, 5).
        return input - Vector3.Dot(input - _position, _normal) * _normal;
    }

    public Vector3 Pick()
    {
        float hit;
        Ray ray = JMonoSingleton<GizmoDisplay>.Instance.Camera.ScreenPointToRay(Input.mousePosition);

		if (_parent != null)
		{
			ray.origin = _parent.InverseTransformPoint(ray.origin);
			ray.direction = _parent.InverseTransformDirection(ray.direction);
		}
		Plane plane = new Plane(_normal, _position);

        plane.Raycast(ray, out hit);

        return ray.GetPoint(hit);
    }
}
