/*
 * Holds a polyline as an array of 2D points plus a stored bounding rectangle. The points-only
 * constructor computes that rectangle, while the points-and-bounds constructor takes it as given.
 */
using UnityEngine;

[System.Serializable]
public class SVGPath {
    public Vector2[] points;
    public Rect bounds;

    public SVGPath() {
    }

    public SVGPath (Vector2[] points) {
        this.points = points;
        RecalculateBounds ();
    }

    public SVGPath (Vector2[] points, Rect bounds) {
        this.points = points;
        this.bounds = bounds;
    }

    public int pointCount {
        get {
            if (points == null) {
                return 0;
            }
            return points.Length;
        }
    }

    public void RecalculateBounds () {
        // Null or empty points yield an all-zero Rect.
        if (points == null || points.Length == 0) {
            bounds = new Rect ();
            return;
        }

        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        int c = points.Length;
        for (int i = 0; i < c; i++) {
            if (points[i].x < minX) {
                minX = points[i].x;
            }
            if (points[i].x > maxX) {
                maxX = points[i].x;
            }

            if (points[i].y < minY) {
                minY = points[i].y;
            }
            if (points[i].y > maxY) {
                maxY = points[i].y;
            }
        }
        // The Rect is built with y set to maxY, so its y holds the top edge, not the minimum; for
        // points (0,0) and (4,2) this gives x 0, y 2, width 4, height 2.
        bounds = new Rect (minX, maxY, maxX - minX, maxY - minY);
    }

}
