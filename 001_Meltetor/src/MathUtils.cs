using UnityEngine;

/// <summary>
/// Turning geometry shared by the bike motion and the AI's speed planning. A bike that turns by a
/// fixed angle and moves a fixed distance each step follows a circle; both halves of that model
/// are here so that they agree.
/// </summary>
public static class MathUtils
{
    /// <summary>
    /// Radius of the circle through three consecutive track points, measured in the track's own
    /// plane: rightBorder is the right border beside prev, so prev->current and prev->rightBorder
    /// span that plane and slopes or banking do not count as turning. Always positive; points in a
    /// line give float.MaxValue.
    /// </summary>
    public static float ComputeRotationRadius(Vector3 prev, Vector3 current, Vector3 next, Vector3 rightBorder)
    {
        Vector3 up = Vector3.Cross(current - prev, rightBorder - prev);
        if (up.sqrMagnitude > Mathf.Epsilon)
        {
            up.Normalize();
            prev = Vector3.ProjectOnPlane(prev, up);
            current = Vector3.ProjectOnPlane(current, up);
            next = Vector3.ProjectOnPlane(next, up);
        }

        Vector3 a = current - prev;
        Vector3 b = next - current;
        Vector3 c = next - prev;
        // Circumradius: |a| |b| |c| / (2 |a x b|).
        float twiceArea = Vector3.Cross(a, b).magnitude;
        if (twiceArea < 1e-6f)
        {
            return float.MaxValue;
        }
        return a.magnitude * b.magnitude * c.magnitude / (2f * twiceArea);
    }

    /// <summary>
    /// Radius of the circle traced by a body that moves distance along a chord and turns by angle
    /// degrees each step, as TranslateAndRotate does: distance / (2 sin(angle / 2)). Always
    /// positive; no turn gives float.MaxValue and no motion 0.
    /// </summary>
    public static float ComputeRotationRadius(float distance, float angle)
    {
        float halfSin = Mathf.Abs(Mathf.Sin(0.5f * angle * Mathf.Deg2Rad));
        if (halfSin < 1e-7f)
        {
            return distance == 0f ? 0f : float.MaxValue;
        }
        return Mathf.Abs(distance) / (2f * halfSin);
    }

    /// <summary>
    /// One step of motion: the transform turns about its up axis and moves translation along
    /// direction turned by half the step's turn, so a constant turn traces the circle that
    /// ComputeRotationRadius(translation, turn) gives. transmission is the grip (0..1) and scales
    /// the turn: with full grip the bike turns by rotation degrees, with less it understeers.
    /// isPlayer does not change the motion; every bike moves alike.
    /// </summary>
    public static void TranslateAndRotate(Transform transform, Vector3 direction, float translation, float rotation, float transmission, bool isPlayer)
    {
        Vector3 up = transform.up;
        if (direction.sqrMagnitude < Mathf.Epsilon)
        {
            direction = transform.forward;
        }
        direction.Normalize();

        float turn = rotation * Mathf.Clamp01(transmission);
        Vector3 travel = Quaternion.AngleAxis(0.5f * turn, up) * direction;
        transform.position += travel * translation;
        transform.rotation = Quaternion.AngleAxis(turn, up) * transform.rotation;
    }
}
