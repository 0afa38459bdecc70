// Part of the stand-in for Unity's physics, written for this project: the geometric tests the
// queries are made of (rays, closest points, distances and overlaps of points, segments, oriented
// boxes and triangles), all in world space.
using System;

namespace UnityEngine
{
    /// <summary>An oriented box: centre, three unit axes and the half size along each.</summary>
    internal struct Obb
    {
        public Vector3 center;
        public Vector3 ax;
        public Vector3 ay;
        public Vector3 az;
        public Vector3 half;

        public Vector3 Axis(int i)
        {
            return i == 0 ? ax : i == 1 ? ay : az;
        }

        public Vector3 Corner(int i)
        {
            float sx = (i & 1) != 0 ? 1f : -1f;
            float sy = (i & 2) != 0 ? 1f : -1f;
            float sz = (i & 4) != 0 ? 1f : -1f;
            return center + ax * (sx * half.x) + ay * (sy * half.y) + az * (sz * half.z);
        }

        /// <summary>Half the length of the box's projection on the axis l.</summary>
        public float Radius(Vector3 l)
        {
            return half.x * MathF.Abs(Vector3.Dot(ax, l)) + half.y * MathF.Abs(Vector3.Dot(ay, l)) + half.z * MathF.Abs(Vector3.Dot(az, l));
        }

        public Vector3 ToLocal(Vector3 p)
        {
            Vector3 d = p - center;
            return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
        }

        public Vector3 ToWorld(Vector3 local)
        {
            return center + ax * local.x + ay * local.y + az * local.z;
        }
    }

    internal static class PhysicsGeometry
    {
        private const float Eps = 1e-7f;

        // the 12 edges of a box as pairs of corner indices (see Obb.Corner)
        private static readonly int[] s_BoxEdges = { 0, 1, 2, 3, 4, 5, 6, 7, 0, 2, 1, 3, 4, 6, 5, 7, 0, 4, 1, 5, 2, 6, 3, 7 };

        // ---- closest points ----

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < Eps) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        /// <summary>Squared distance between segments p1q1 and p2q2, with the closest points.</summary>
        public static float SegmentSegmentSqr(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a <= Eps && e <= Eps)
            {
                c1 = p1;
                c2 = p2;
                return (c1 - c2).sqrMagnitude;
            }
            if (a <= Eps)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Eps)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > Eps * a * e ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).sqrMagnitude;
        }

        /// <summary>The point of triangle abc nearest to p.</summary>
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float v = d1 / (d1 - d3);
                return a + ab * v;
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float w = d2 / (d2 - d6);
                return a + ac * w;
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + (c - b) * w;
            }
            float denom = 1f / (va + vb + vc);
            float vv = vb * denom;
            float ww = vc * denom;
            return a + ab * vv + ac * ww;
        }

        /// <summary>The point of the box nearest to p (p itself when inside).</summary>
        public static Vector3 ClosestOnBox(Vector3 p, in Obb box)
        {
            Vector3 l = box.ToLocal(p);
            l.x = Mathf.Clamp(l.x, -box.half.x, box.half.x);
            l.y = Mathf.Clamp(l.y, -box.half.y, box.half.y);
            l.z = Mathf.Clamp(l.z, -box.half.z, box.half.z);
            return box.ToWorld(l);
        }

        // ---- segment distances ----

        /// <summary>True when segment ab crosses the box (or lies in it).</summary>
        public static bool SegmentIntersectsBox(Vector3 a, Vector3 b, in Obb box)
        {
            Vector3 o = box.ToLocal(a);
            Vector3 d = box.ToLocal(b) - o;
            float t0 = 0f;
            float t1 = 1f;
            for (int i = 0; i < 3; i++)
            {
                float h = box.half[i];
                if (MathF.Abs(d[i]) < Eps)
                {
                    if (o[i] < -h || o[i] > h) return false;
                    continue;
                }
                float inv = 1f / d[i];
                float ta = (-h - o[i]) * inv;
                float tb = (h - o[i]) * inv;
                if (ta > tb)
                {
                    float tmp = ta;
                    ta = tb;
                    tb = tmp;
                }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            return true;
        }

        /// <summary>Squared distance between segment ab and the box (0 when they meet).</summary>
        public static float SegmentBoxSqr(Vector3 a, Vector3 b, in Obb box)
        {
            if (SegmentIntersectsBox(a, b, box)) return 0f;
            float best = (ClosestOnBox(a, box) - a).sqrMagnitude;
            best = MathF.Min(best, (ClosestOnBox(b, box) - b).sqrMagnitude);
            for (int i = 0; i < s_BoxEdges.Length; i += 2)
            {
                Vector3 c1;
                Vector3 c2;
                best = MathF.Min(best, SegmentSegmentSqr(a, b, box.Corner(s_BoxEdges[i]), box.Corner(s_BoxEdges[i + 1]), out c1, out c2));
            }
            return best;
        }

        /// <summary>True when segment pq crosses triangle abc (either side).</summary>
        public static bool SegmentIntersectsTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c)
        {
            float t;
            float u;
            float v;
            Vector3 d = q - p;
            return RayTriangle(p, d, a, b, c, false, out t, out u, out v) && t <= 1f;
        }

        /// <summary>Squared distance between segment pq and triangle abc (0 when they meet).</summary>
        public static float SegmentTriangleSqr(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c)
        {
            if (SegmentIntersectsTriangle(p, q, a, b, c)) return 0f;
            float best = (ClosestOnTriangle(p, a, b, c) - p).sqrMagnitude;
            best = MathF.Min(best, (ClosestOnTriangle(q, a, b, c) - q).sqrMagnitude);
            Vector3 c1;
            Vector3 c2;
            best = MathF.Min(best, SegmentSegmentSqr(p, q, a, b, out c1, out c2));
            best = MathF.Min(best, SegmentSegmentSqr(p, q, b, c, out c1, out c2));
            best = MathF.Min(best, SegmentSegmentSqr(p, q, c, a, out c1, out c2));
            return best;
        }

        // ---- rays ----

        /// <summary>
        /// Möller-Trumbore. t is in units of d (so the world distance when d is unit length); u and
        /// v weigh b and c. With cullBack only the front face is hit: the side that Unity's
        /// clockwise winding faces, where Cross(b - a, c - a) points.
        /// </summary>
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, bool cullBack, out float t, out float u, out float v)
        {
            t = 0f;
            u = 0f;
            v = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 pv = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, pv);
            // det > 0 means d points against Cross(e1, e2), the front normal
            if (cullBack)
            {
                if (det <= 1e-12f) return false;
            }
            else if (MathF.Abs(det) <= 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 tv = o - a;
            u = Vector3.Dot(tv, pv) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(tv, e1);
            v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }

        /// <summary>
        /// Ray (unit direction) against the capsule of segment p0p1 and radius r (a sphere when
        /// p0 == p1). A ray starting inside is not a hit, as in the engine.
        /// </summary>
        public static bool RayRounded(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float r, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (r <= 0f) return false;
            if ((ClosestOnSegment(o, p0, p1) - o).sqrMagnitude < r * r) return false;
            float best = float.PositiveInfinity;
            float ts;
            if (RaySphere(o, d, p0, r, out ts) && ts < best) best = ts;
            if (RaySphere(o, d, p1, r, out ts) && ts < best) best = ts;
            Vector3 ba = p1 - p0;
            float baba = Vector3.Dot(ba, ba);
            if (baba > Eps)
            {
                Vector3 oc = o - p0;
                float bard = Vector3.Dot(ba, d);
                float baoc = Vector3.Dot(ba, oc);
                float qa = baba - bard * bard;
                float qb = baba * Vector3.Dot(oc, d) - baoc * bard;
                float qc = baba * Vector3.Dot(oc, oc) - baoc * baoc - r * r * baba;
                float h = qb * qb - qa * qc;
                if (qa > Eps && h >= 0f)
                {
                    float tc = (-qb - MathF.Sqrt(h)) / qa;
                    float y = baoc + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba && tc < best) best = tc;
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 hp = o + d * t;
            normal = (hp - ClosestOnSegment(hp, p0, p1)).normalized;
            return true;
        }

        /// <summary>Ray (unit direction) entering the sphere; false when it starts inside or misses.</summary>
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc < 0f) return false;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            if (t < 0f) t = 0f;
            return true;
        }

        /// <summary>Ray entering the box; false when it starts inside or misses.</summary>
        public static bool RayBox(Vector3 o, Vector3 d, in Obb box, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 lo = box.ToLocal(o);
            Vector3 ld = new Vector3(Vector3.Dot(d, box.ax), Vector3.Dot(d, box.ay), Vector3.Dot(d, box.az));
            if (MathF.Abs(lo.x) < box.half.x && MathF.Abs(lo.y) < box.half.y && MathF.Abs(lo.z) < box.half.z) return false;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float h = box.half[i];
                if (MathF.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < -h || lo[i] > h) return false;
                    continue;
                }
                float inv = 1f / ld[i];
                float t1 = (-h - lo[i]) * inv;
                float t2 = (h - lo[i]) * inv;
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMax < 0f || tMin < -1e-5f) return false;
            t = MathF.Max(tMin, 0f);
            normal = box.Axis(axis) * sign;
            return true;
        }

        // ---- sweeps of a sphere (ray against the shape grown by the radius) ----

        /// <summary>
        /// Sphere of radius r moving from o along unit d against the box. The sphere must not
        /// touch the box at the start. Gives the travel and the contact point and normal.
        /// </summary>
        public static bool SweepSphereBox(Vector3 o, float r, Vector3 d, in Obb box, out float t, out Vector3 point, out Vector3 normal)
        {
            float best = float.PositiveInfinity;
            float tt;
            Vector3 n;
            for (int i = 0; i < 3; i++)
            {
                Obb grown = box;
                Vector3 h = box.half;
                h[i] += r;
                grown.half = h;
                if (RayBox(o, d, grown, out tt, out n) && tt < best) best = tt;
            }
            for (int i = 0; i < s_BoxEdges.Length; i += 2)
            {
                if (RayRounded(o, d, box.Corner(s_BoxEdges[i]), box.Corner(s_BoxEdges[i + 1]), r, out tt, out n) && tt < best) best = tt;
            }
            t = best;
            point = Vector3.zero;
            normal = Vector3.zero;
            if (float.IsPositiveInfinity(best)) return false;
            Vector3 c = o + d * t;
            point = ClosestOnBox(c, box);
            normal = (c - point).normalized;
            return true;
        }

        /// <summary>
        /// Sphere of radius r moving from o along unit d against triangle abc, front face only.
        /// The sphere must not touch the triangle at the start.
        /// </summary>
        public static bool SweepSphereTriangle(Vector3 o, float r, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            Vector3 n = Vector3.Cross(b - a, c - a);
            float len = n.magnitude;
            if (len < 1e-12f) return false;
            n /= len;
            if (Vector3.Dot(d, n) > 0f) return false;
            float best = float.PositiveInfinity;
            float tt;
            float u;
            float v;
            Vector3 shift = n * (Vector3.Dot(o - a, n) >= 0f ? r : -r);
            if (RayTriangle(o, d, a + shift, b + shift, c + shift, false, out tt, out u, out v) && tt < best) best = tt;
            Vector3 en;
            if (RayRounded(o, d, a, b, r, out tt, out en) && tt < best) best = tt;
            if (RayRounded(o, d, b, c, r, out tt, out en) && tt < best) best = tt;
            if (RayRounded(o, d, c, a, r, out tt, out en) && tt < best) best = tt;
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            Vector3 center = o + d * t;
            point = ClosestOnTriangle(center, a, b, c);
            Vector3 away = center - point;
            normal = away.sqrMagnitude > 1e-12f ? away.normalized : n;
            return true;
        }

        // ---- separating axis tests ----

        private static bool Separated(Vector3 l, float ra, float rb, float dist)
        {
            if (l.sqrMagnitude < 1e-10f) return false;
            return MathF.Abs(dist) > ra + rb;
        }

        public static bool BoxBox(in Obb a, in Obb b)
        {
            Vector3 t = b.center - a.center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 l = a.Axis(i);
                if (Separated(l, a.half[i], b.Radius(l), Vector3.Dot(t, l))) return false;
                l = b.Axis(i);
                if (Separated(l, a.Radius(l), b.half[i], Vector3.Dot(t, l))) return false;
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 l = Vector3.Cross(a.Axis(i), b.Axis(j));
                    if (Separated(l, a.Radius(l), b.Radius(l), Vector3.Dot(t, l))) return false;
                }
            }
            return true;
        }

        public static bool BoxTriangle(in Obb box, Vector3 a, Vector3 b, Vector3 c)
        {
            // in the box's frame the box is an axis-aligned box at the origin
            Vector3 v0 = box.ToLocal(a);
            Vector3 v1 = box.ToLocal(b);
            Vector3 v2 = box.ToLocal(c);
            Vector3 h = box.half;
            for (int i = 0; i < 3; i++)
            {
                float mn = MathF.Min(v0[i], MathF.Min(v1[i], v2[i]));
                float mx = MathF.Max(v0[i], MathF.Max(v1[i], v2[i]));
                if (mn > h[i] || mx < -h[i]) return false;
            }
            Vector3 e0 = v1 - v0;
            Vector3 e1 = v2 - v1;
            Vector3 e2 = v0 - v2;
            if (!OverlapOnAxis(Vector3.Cross(e0, e1), v0, v1, v2, h)) return false;
            Vector3[] edges = { e0, e1, e2 };
            Vector3[] units = { Vector3.right, Vector3.up, Vector3.forward };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (!OverlapOnAxis(Vector3.Cross(units[i], edges[j]), v0, v1, v2, h)) return false;
                }
            }
            return true;
        }

        private static bool OverlapOnAxis(Vector3 l, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 h)
        {
            if (l.sqrMagnitude < 1e-12f) return true;
            float p0 = Vector3.Dot(v0, l);
            float p1 = Vector3.Dot(v1, l);
            float p2 = Vector3.Dot(v2, l);
            float r = h.x * MathF.Abs(l.x) + h.y * MathF.Abs(l.y) + h.z * MathF.Abs(l.z);
            float mn = MathF.Min(p0, MathF.Min(p1, p2));
            float mx = MathF.Max(p0, MathF.Max(p1, p2));
            return !(mn > r || mx < -r);
        }

        /// <summary>Two triangles meet when an edge of one crosses the other (coplanar overlap is not seen).</summary>
        public static bool TriangleTriangle(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
        {
            return SegmentIntersectsTriangle(a0, a1, b0, b1, b2)
                || SegmentIntersectsTriangle(a1, a2, b0, b1, b2)
                || SegmentIntersectsTriangle(a2, a0, b0, b1, b2)
                || SegmentIntersectsTriangle(b0, b1, a0, a1, a2)
                || SegmentIntersectsTriangle(b1, b2, a0, a1, a2)
                || SegmentIntersectsTriangle(b2, b0, a0, a1, a2);
        }

        // ---- bounds ----

        public static Bounds BoxBounds(in Obb box)
        {
            Vector3 e = new Vector3(
                box.half.x * MathF.Abs(box.ax.x) + box.half.y * MathF.Abs(box.ay.x) + box.half.z * MathF.Abs(box.az.x),
                box.half.x * MathF.Abs(box.ax.y) + box.half.y * MathF.Abs(box.ay.y) + box.half.z * MathF.Abs(box.az.y),
                box.half.x * MathF.Abs(box.ax.z) + box.half.y * MathF.Abs(box.ay.z) + box.half.z * MathF.Abs(box.az.z));
            return new Bounds(box.center, e * 2f);
        }

        public static Bounds SegmentBounds(Vector3 a, Vector3 b, float r)
        {
            Bounds bb = new Bounds(a, Vector3.zero);
            bb.Encapsulate(b);
            bb.Expand(2f * r);
            return bb;
        }
    }
}
