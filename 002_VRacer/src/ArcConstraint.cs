/*
 * Keeps a point at a fixed distance from a centre point. Apply pushes any input out or in along
 * the line from `_position` until it lies on a sphere of `_radius`. Pick casts a ray from the
 * gizmo camera through the mouse cursor onto the plane spanned by `_right` and `_forward`, then
 * runs the hit point through Apply.
 */
using UnityEngine;

public class ArcConstraint : IGizmoConstraint
{
    public ArcConstraint(float radius, float minAngle, float maxAngle, Transform parent, Vector3 position, Vector3 forward, Vector3 right)
    {
        _radius = radius;
        _minAngle = minAngle;
        _maxAngle = maxAngle;
        _parent = parent;
        _position = position;
        _forward = forward;
        _right = right;
    }

    public Vector3 Apply(Vector3 input)
    {
        // For example, with `_position` at the origin and radius 2, the input (0,0,5) becomes
        // (0,0,2). Unity's `normalized` returns zero for a near-zero vector, so an input at the
        // centre itself returns `_position`.
        return _position + _radius * (input - _position).normalized;
    }

    public Vector3 Pick()
    {
        // The plane normal is derived fresh on every pick from the two axes given to the
        // constructor.
        _planeNormal = Vector3.Cross(_right, _forward);
        _planePosition = _position;

        var plane = new Plane(_planeNormal, _planePosition);
        float d;
        Ray ray = GizmoDisplay.Instance.Camera.ScreenPointToRay(Input.mousePosition);
        // The ray is brought into the parent's local space, so the plane through `_position` and
        // the returned point are both expressed in that space.
        if (_parent != null)
        {
            ray.origin = _parent.InverseTransformPoint(ray.origin);
            ray.direction = _parent.InverseTransformDirection(ray.direction);
        }
        plane.Raycast(ray, out d);
        Vector3 onPlane = ray.GetPoint(d);
        Vector3 arcPoint = Apply(onPlane);
        return arcPoint;
    }


    public void DebugPlane()
    {
    }


    private float _radius = 1f;
    private float _minAngle;
    private float _maxAngle = 360f;

    private Transform _parent;
    private Vector3 _position;
    private Vector3 _forward;
    private Vector3 _right;

    private Vector3 _planeNormal;
    private Vector3 _planePosition;
}
