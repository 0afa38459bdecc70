// Part of the stand-in for Unity's physics, written for this project: a collider's (or a query's)
// shape in world space - a sphere or capsule (a segment with a radius), an oriented box or a
// triangle mesh - with the ray, sphere-sweep, overlap and closest-point tests between them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal enum ShapeKind
    {
        Rounded,
        Box,
        Mesh
    }

    internal struct ShapeHit
    {
        public float distance;
        public Vector3 point;
        public Vector3 normal;
        public int triangle;
        public Vector3 barycentric;
    }

    internal struct PhysicsShape
    {
        public ShapeKind kind;
        public Vector3 p0;
        public Vector3 p1;
        public float radius;
        public Obb box;
        public MeshTree tree;
        public Matrix4x4 toWorld;
        public Matrix4x4 toLocal;
        public bool mirrored;
        public Bounds meshBounds;

        [ThreadStatic] private static List<int> s_Tris;
        [ThreadStatic] private static List<int> s_Tris2;

        private static List<int> Tris { get { return s_Tris ?? (s_Tris = new List<int>()); } }
        private static List<int> Tris2 { get { return s_Tris2 ?? (s_Tris2 = new List<int>()); } }

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            return new PhysicsShape { kind = ShapeKind.Rounded, p0 = center, p1 = center, radius = radius };
        }

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            return new PhysicsShape { kind = ShapeKind.Rounded, p0 = a, p1 = b, radius = radius };
        }

        public static PhysicsShape Box(Obb box)
        {
            return new PhysicsShape { kind = ShapeKind.Box, box = box };
        }

        /// <summary>The mesh's triangles placed by localToWorld; false when the matrix is singular.</summary>
        public static bool Mesh(MeshTree tree, Matrix4x4 localToWorld, out PhysicsShape shape)
        {
            shape = default(PhysicsShape);
            float det = localToWorld.determinant;
            if (MathF.Abs(det) < 1e-18f || float.IsNaN(det)) return false;
            shape.kind = ShapeKind.Mesh;
            shape.tree = tree;
            shape.toWorld = localToWorld;
            shape.toLocal = localToWorld.inverse;
            shape.mirrored = det < 0f;
            shape.meshBounds = Transformed(tree.bounds, localToWorld);
            return true;
        }

        /// <summary>The axis-aligned box around b's corners moved by m.</summary>
        private static Bounds Transformed(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center);
            Vector3 e = b.extents;
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
            Vector3 y = m.MultiplyVector(new Vector3(0f, e.y, 0f));
            Vector3 z = m.MultiplyVector(new Vector3(0f, 0f, e.z));
            Vector3 ext = new Vector3(
                MathF.Abs(x.x) + MathF.Abs(y.x) + MathF.Abs(z.x),
                MathF.Abs(x.y) + MathF.Abs(y.y) + MathF.Abs(z.y),
                MathF.Abs(x.z) + MathF.Abs(y.z) + MathF.Abs(z.z));
            return new Bounds(c, ext * 2f);
        }

        /// <summary>A mesh triangle in world space.</summary>
        public void Triangle(int index, out Vector3 a, out Vector3 b, out Vector3 c)
        {
            tree.Triangle(index, out a, out b, out c);
            a = toWorld.MultiplyPoint3x4(a);
            b = toWorld.MultiplyPoint3x4(b);
            c = toWorld.MultiplyPoint3x4(c);
        }

        /// <summary>The mesh triangles that may meet the world box.</summary>
        private void Candidates(Bounds world, List<int> result)
        {
            tree.Query(Transformed(world, toLocal), result);
        }

        public Bounds Bounds()
        {
            switch (kind)
            {
                case ShapeKind.Rounded: return PhysicsGeometry.SegmentBounds(p0, p1, radius);
                case ShapeKind.Box: return PhysicsGeometry.BoxBounds(box);
                default: return meshBounds;
            }
        }

        // ---- rays ----

        /// <summary>The ray (unit direction) entering the shape within maxDistance; not when it starts inside.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxDistance, out ShapeHit hit)
        {
            hit = new ShapeHit { triangle = -1 };
            float t;
            Vector3 n;
            switch (kind)
            {
                case ShapeKind.Rounded:
                    if (!PhysicsGeometry.RayRounded(o, d, p0, p1, radius, out t, out n) || t > maxDistance) return false;
                    break;
                case ShapeKind.Box:
                    if (!PhysicsGeometry.RayBox(o, d, box, out t, out n) || t > maxDistance) return false;
                    break;
                default:
                {
                    int tri;
                    float u;
                    float v;
                    // an affine map keeps the ray parameter, so t stays the world distance
                    if (!tree.Raycast(toLocal.MultiplyPoint3x4(o), toLocal.MultiplyVector(d), maxDistance, mirrored, out t, out tri, out u, out v)) return false;
                    Vector3 a;
                    Vector3 b;
                    Vector3 c;
                    Triangle(tri, out a, out b, out c);
                    n = Vector3.Cross(b - a, c - a).normalized;
                    hit.triangle = tri;
                    hit.barycentric = new Vector3(1f - u - v, u, v);
                    break;
                }
            }
            hit.distance = t;
            hit.point = o + d * t;
            hit.normal = n;
            return true;
        }

        // ---- sphere sweeps ----

        /// <summary>
        /// A sphere of radius r moving from o along unit d up to maxDistance. When it touches the
        /// shape at the start, initialOverlap is set and no hit is given (for a mesh only the
        /// triangles it touches are left out).
        /// </summary>
        public bool SphereCast(Vector3 o, float r, Vector3 d, float maxDistance, out ShapeHit hit, out bool initialOverlap)
        {
            hit = new ShapeHit { triangle = -1 };
            // Unity's SphereCastAll reports a collider that the sphere already touches at the
            // start as a hit with distance zero, point zero and a normal opposite the sweep; this
            // method gives no hit for such a shape and only sets initialOverlap.
            initialOverlap = false;
            float t;
            Vector3 point;
            Vector3 normal;
            switch (kind)
            {
                case ShapeKind.Rounded:
                {
                    Vector3 s = PhysicsGeometry.ClosestOnSegment(o, p0, p1);
                    if ((s - o).sqrMagnitude < (radius + r) * (radius + r))
                    {
                        initialOverlap = true;
                        return false;
                    }
                    if (!PhysicsGeometry.RayRounded(o, d, p0, p1, radius + r, out t, out normal) || t > maxDistance) return false;
                    Vector3 center = o + d * t;
                    Vector3 core = PhysicsGeometry.ClosestOnSegment(center, p0, p1);
                    point = core + normal * radius;
                    break;
                }
                case ShapeKind.Box:
                    if ((PhysicsGeometry.ClosestOnBox(o, box) - o).sqrMagnitude < r * r)
                    {
                        initialOverlap = true;
                        return false;
                    }
                    if (!PhysicsGeometry.SweepSphereBox(o, r, d, box, out t, out point, out normal) || t > maxDistance) return false;
                    break;
                default:
                {
                    float reach = maxDistance;
                    float limit = (meshBounds.center - o).magnitude + meshBounds.extents.magnitude + r;
                    if (float.IsInfinity(reach) || reach > limit) reach = limit;
                    Bounds query = PhysicsGeometry.SegmentBounds(o, o + d * reach, r);
                    List<int> tris = Tris;
                    Candidates(query, tris);
                    float best = float.PositiveInfinity;
                    int bestTri = -1;
                    point = Vector3.zero;
                    normal = Vector3.zero;
                    foreach (int tri in tris)
                    {
                        Vector3 a;
                        Vector3 b;
                        Vector3 c;
                        Triangle(tri, out a, out b, out c);
                        if ((PhysicsGeometry.ClosestOnTriangle(o, a, b, c) - o).sqrMagnitude < r * r)
                        {
                            initialOverlap = true;
                            continue;
                        }
                        float tt;
                        Vector3 pt;
                        Vector3 nn;
                        if (PhysicsGeometry.SweepSphereTriangle(o, r, d, a, b, c, out tt, out pt, out nn) && tt <= maxDistance && tt < best)
                        {
                            best = tt;
                            bestTri = tri;
                            point = pt;
                            normal = nn;
                        }
                    }
                    if (bestTri < 0) return false;
                    t = best;
                    hit.triangle = bestTri;
                    Vector3 ta;
                    Vector3 tb;
                    Vector3 tc;
                    Triangle(bestTri, out ta, out tb, out tc);
                    hit.barycentric = Barycentric(point, ta, tb, tc);
                    break;
                }
            }
            hit.distance = t;
            hit.point = point;
            hit.normal = normal;
            return true;
        }

        private static Vector3 Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 v0 = b - a;
            Vector3 v1 = c - a;
            Vector3 v2 = p - a;
            float d00 = Vector3.Dot(v0, v0);
            float d01 = Vector3.Dot(v0, v1);
            float d11 = Vector3.Dot(v1, v1);
            float d20 = Vector3.Dot(v2, v0);
            float d21 = Vector3.Dot(v2, v1);
            float denom = d00 * d11 - d01 * d01;
            if (MathF.Abs(denom) < 1e-12f) return new Vector3(1f, 0f, 0f);
            float v = (d11 * d20 - d01 * d21) / denom;
            float w = (d00 * d21 - d01 * d20) / denom;
            return new Vector3(1f - v - w, v, w);
        }

        // ---- overlaps ----

        public static bool Overlap(in PhysicsShape a, in PhysicsShape b)
        {
            if (a.kind > b.kind) return Overlap(b, a);
            if (!a.Bounds().Intersects(b.Bounds())) return false;
            Vector3 c1;
            Vector3 c2;
            switch (a.kind)
            {
                case ShapeKind.Rounded:
                {
                    float rr = a.radius;
                    if (b.kind == ShapeKind.Rounded)
                    {
                        float r = a.radius + b.radius;
                        return PhysicsGeometry.SegmentSegmentSqr(a.p0, a.p1, b.p0, b.p1, out c1, out c2) <= r * r;
                    }
                    if (b.kind == ShapeKind.Box) return PhysicsGeometry.SegmentBoxSqr(a.p0, a.p1, b.box) <= rr * rr;
                    List<int> tris = Tris;
                    b.Candidates(a.Bounds(), tris);
                    foreach (int tri in tris)
                    {
                        Vector3 ta;
                        Vector3 tb;
                        Vector3 tc;
                        b.Triangle(tri, out ta, out tb, out tc);
                        if (PhysicsGeometry.SegmentTriangleSqr(a.p0, a.p1, ta, tb, tc) <= rr * rr) return true;
                    }
                    return false;
                }
                case ShapeKind.Box:
                {
                    if (b.kind == ShapeKind.Box) return PhysicsGeometry.BoxBox(a.box, b.box);
                    List<int> tris = Tris;
                    b.Candidates(a.Bounds(), tris);
                    foreach (int tri in tris)
                    {
                        Vector3 ta;
                        Vector3 tb;
                        Vector3 tc;
                        b.Triangle(tri, out ta, out tb, out tc);
                        if (PhysicsGeometry.BoxTriangle(a.box, ta, tb, tc)) return true;
                    }
                    return false;
                }
                default:
                {
                    List<int> mine = new List<int>();
                    a.Candidates(b.meshBounds, mine);
                    List<int> theirs = Tris2;
                    foreach (int tri in mine)
                    {
                        Vector3 a0;
                        Vector3 a1;
                        Vector3 a2;
                        a.Triangle(tri, out a0, out a1, out a2);
                        Bounds tb = new Bounds(a0, Vector3.zero);
                        tb.Encapsulate(a1);
                        tb.Encapsulate(a2);
                        b.Candidates(tb, theirs);
                        foreach (int other in theirs)
                        {
                            Vector3 b0;
                            Vector3 b1;
                            Vector3 b2;
                            b.Triangle(other, out b0, out b1, out b2);
                            if (PhysicsGeometry.TriangleTriangle(a0, a1, a2, b0, b1, b2)) return true;
                        }
                    }
                    return false;
                }
            }
        }
    }
}
