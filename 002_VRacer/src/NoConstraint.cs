/*
 * Constraint that returns points unchanged and always picks the origin.
 */
using UnityEngine;

public class NoConstraint : IGizmoConstraint
{
    public Vector3 Pick()
    {
        return Vector3.zero;
    }

    public Vector3 Apply(Vector3 input)
    {
        return input;
    }
}
