/*
 * A serializable sample of the track cross-section at one distance from the start line. It stores
 * the sample's centre, half width, a local right/up/forward frame, apex points and AI motion
 * values. Its methods project world positions onto the segment from the left border to the right
 * border and report where a point lies across or beyond the track. The static Lerp builds an
 * in-between sample from two neighbouring ones and rebuilds a square frame for it.
 */
using UnityEngine;

[System.Serializable]
public class AiData {

    public Vector3 center;
    public float lengthFromStartLine;
    public float halfWidth;
    public float radiusOnRaceLine;
    public float radiusOnCenter;
    public bool turnLeft;

    public Vector3 forward;
    public Vector3 right;
    public Vector3 up;

    /// <summary>
    /// Shared by every instance but read only in the constructor, so changing it later leaves
    /// existing apex arrays at their old length.
    /// </summary>
    public static int apexCount = 4;
    public Vector3[] apex;

    public float speed;

    public AiData() {
        apex = new Vector3[apexCount];
    }

    /// <summary>
    /// 0 gives the left border, 0.5 the centre and 1 the right border; for example raceLine 0.75
    /// with halfWidth 4 gives center + 2 * right.
    /// </summary>
    public float raceLine = 0.5f; // Lerp between min raceline and maxradius => from 0 to 1
    private Vector3 _v;
    private Vector3 _f;

    public Vector3 V { get => _v; set => _v = value; }
    public Vector3 Force { get => _f; set => _f = value; }

    // Raceline position
    public Vector3 RaceLinePosition => center + halfWidth * 2 * (raceLine - 0.5f) * right;

    // Track width position
    public Vector3 RightBorderPosition => center + halfWidth * right;
    public Vector3 LeftBorderPosition => center - halfWidth * right;

    /// <summary>
    /// f scales the half width: f = 1 matches the plain border positions, and f = 1.5 lies half a
    /// half-width outside the track.
    /// </summary>
    public Vector3 WideRightBorderPosition(float f) => center + f * halfWidth * right;
    public Vector3 WideLeftBorderPosition(float f) => center - f * halfWidth * right;

    /// <summary>
    /// Projects pos onto the left-to-right segment and returns the clamped fraction, the same as
    /// NormalizedPositionOnSegment. With halfWidth 5 and pos 2 units right of centre: 7 * 10 / 100
    /// = 0.7. halfWidth must be non-zero, or the division is by zero.
    /// </summary>
    public float PositionToSegmentOffset(Vector3 pos) {
        Vector3 direction = pos - LeftBorderPosition;
        Vector3 segment = RightBorderPosition - LeftBorderPosition;
        return Mathf.Clamp01(Vector3.Dot(direction, segment) / segment.sqrMagnitude);
    }

    /// <summary>
    /// Signed distance along forward from the centre, positive ahead of it when forward is a unit
    /// vector.
    /// </summary>
    public float LocalZ(Vector3 pos) => Vector3.Dot(forward, pos - center);

    /// <summary>
    /// Counts only the part of the overshoot that lies along the segment, measured past whichever
    /// border was crossed; it is 0 anywhere within the track width, whatever the height or forward
    /// offset.
    /// </summary>
    public float DistanceFromSegment(Vector3 pos) {
        Vector3 direction = pos - LeftBorderPosition;
        Vector3 segment = RightBorderPosition - LeftBorderPosition;
        float norm = Vector3.Dot(direction, segment) / segment.sqrMagnitude;
        if (norm < 0) {
            return -norm * segment.magnitude;
        } else if (norm > 1) {
            return (norm - 1) * segment.magnitude;
        }
        return 0;
    }

    /// <summary>
    /// Same overshoot as DistanceFromSegment, but positive past the left border and negative past
    /// the right border.
    /// </summary>
    public float SignedDistanceFromSegment(Vector3 pos) {
        Vector3 direction = pos - LeftBorderPosition;
        Vector3 segment = RightBorderPosition - LeftBorderPosition;
        float norm = Vector3.Dot(direction, segment) / segment.sqrMagnitude;
        if (norm < 0) {
            return -norm * segment.magnitude;
        } else if (norm > 1) {
            return (1 - norm) * segment.magnitude;
        }
        return 0;
    }

    public float NormalizedPositionOnSegment(Vector3 pos) {
        Vector3 direction = pos - LeftBorderPosition;
        Vector3 segment = RightBorderPosition - LeftBorderPosition;
        return Mathf.Clamp01(Vector3.Dot(direction, segment) / segment.sqrMagnitude);
    }

    /// <summary>
    /// With clamp, Vector3.Lerp keeps offset within 0..1; without it the point extrapolates, so
    /// offset 1.5 lies one halfWidth beyond the right border.
    /// </summary>
    public Vector3 SegmentOffsetToPosition(float offset, bool clamp) {
        if (clamp) {
            return Vector3.Lerp(LeftBorderPosition, RightBorderPosition, offset);
        } else {
            return (1 - offset) * LeftBorderPosition + offset * RightBorderPosition;
        }
    }

    /// <summary>
    /// Gives the distance from the infinite line through both borders, not only from the segment.
    /// The sign comes from the y of the cross product, so it flips between the two sides of that
    /// line as seen from above.
    /// </summary>
    public float SignedDetailedDistanceFromSegment(Vector3 position) {
        Vector3 directionASegment = position - LeftBorderPosition;
        Vector3 segment = RightBorderPosition - LeftBorderPosition;
        float norm = Vector3.Dot(directionASegment, segment) / segment.sqrMagnitude;
        Vector3 vp = LeftBorderPosition + (RightBorderPosition - LeftBorderPosition) * norm;
        Vector3 distanceVector = position - vp;
        return distanceVector.magnitude * (Vector3.Cross(RightBorderPosition - LeftBorderPosition, distanceVector).y < 0 ? 1 : -1);
    }

    /// <summary>
    /// The distance is interpolated from previousDistance and distance, not from a and b. Speed,
    /// apex points and raceLine keep their defaults.
    /// </summary>
    public static AiData Lerp(AiData a, AiData b, float previousDistance, float distance, float p) {
        p = Mathf.Clamp01(p);

        AiData ai = new AiData();

        Vector3 leftPosition = Vector3.Lerp(a.LeftBorderPosition, b.LeftBorderPosition, p);
        Vector3 rightPosition = Vector3.Lerp(a.RightBorderPosition, b.RightBorderPosition, p);

        ai.center = (leftPosition + rightPosition) / 2f;
        ai.lengthFromStartLine = Mathf.Lerp(previousDistance, distance, p);
        ai.halfWidth = (rightPosition - ai.center).magnitude;
        ai.right = (rightPosition - ai.center).normalized;

        // up is slerped and forward is taken as right × up. up is then recomputed from forward ×
        // right, so all three axes are perpendicular even when the interpolated up was not.
        ai.up = Vector3.Slerp(a.up, b.up, p);
        ai.forward = Vector3.Cross(ai.right, ai.up).normalized;
        ai.up = Vector3.Cross(ai.forward, ai.right);

        return ai;
    }
}
