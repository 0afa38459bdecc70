// Part of the stand-in for the Unity engine, written for this project: the meshes of the built-in
// primitives (GameObject.CreatePrimitive) with the engine's sizes - a unit cube, a sphere of radius
// 0.5, and a cylinder 2 high and 0.5 in radius along Y - so that their mesh colliders and bounds are
// real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PrimitiveMeshes
    {
        internal static Mesh Create(PrimitiveType type)
        {
            Mesh mesh;
            switch (type)
            {
                case PrimitiveType.Cube: mesh = Cube(); break;
                case PrimitiveType.Sphere: mesh = Lathe(Arc(0.5f, 0f, 16, -90f, 90f), 0f); break;
                // Every type other than Cube and Sphere gets this cylinder here, whereas Unity
                // gives Capsule, Plane and Quad meshes of their own shape.
                default:
                {
                    List<Vector2> profile = new List<Vector2>
                    {
                        new Vector2(0f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, -1f),
                        new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, 1f)
                    };
                    mesh = Lathe(profile, 0f);
                    break;
                }
            }
            mesh.name = type.ToString();
            return mesh;
        }

        private static Mesh Build(List<Vector3> v, List<Vector2> uv, List<int> t)
        {
            Mesh mesh = new Mesh();
            mesh.SetVertices(v);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            return mesh;
        }

        private static Mesh Cube()
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 n in normals)
            {
                Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 w = Vector3.Cross(n, u);
                int b = v.Count;
                v.Add((n - u - w) * 0.5f);
                v.Add((n + u - w) * 0.5f);
                v.Add((n + u + w) * 0.5f);
                v.Add((n - u + w) * 0.5f);
                uv.Add(new Vector2(0f, 0f));
                uv.Add(new Vector2(1f, 0f));
                uv.Add(new Vector2(1f, 1f));
                uv.Add(new Vector2(0f, 1f));
                AddOutward(t, v, b, b + 1, b + 2, n);
                AddOutward(t, v, b, b + 2, b + 3, n);
            }
            return Build(v, uv, t);
        }

        /// <summary>Points (radius, height) on a quarter or half circle of radius r around height y0.</summary>
        private static List<Vector2> Arc(float r, float y0, int steps, float fromDeg, float toDeg)
        {
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i <= steps; i++)
            {
                float a = (fromDeg + (toDeg - fromDeg) * i / steps) * Mathf.Deg2Rad;
                points.Add(new Vector2(r * MathF.Cos(a), y0 + r * MathF.Sin(a)));
            }
            return points;
        }

        /// <summary>Turns the (radius, height) profile around Y; faces point away from the Y segment of half length core.</summary>
        private static Mesh Lathe(List<Vector2> profile, float core)
        {
            // The rings, segments, vertex order and UVs of these meshes are this stub's own, so
            // their vertex and triangle counts differ from those of Unity's built-in sphere and
            // cylinder.
            const int segments = 24;
            List<Vector3> v = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            for (int i = 0; i < profile.Count; i++)
            {
                for (int j = 0; j <= segments; j++)
                {
                    float a = 2f * MathF.PI * j / segments;
                    v.Add(new Vector3(profile[i].x * MathF.Cos(a), profile[i].y, profile[i].x * MathF.Sin(a)));
                    uv.Add(new Vector2((float)j / segments, (float)i / (profile.Count - 1)));
                }
            }
            for (int i = 0; i + 1 < profile.Count; i++)
            {
                for (int j = 0; j < segments; j++)
                {
                    int a = i * (segments + 1) + j;
                    int b = a + 1;
                    int c = a + segments + 1;
                    int d = c + 1;
                    AddAwayFromCore(t, v, a, b, d, core);
                    AddAwayFromCore(t, v, a, d, c, core);
                }
            }
            return Build(v, uv, t);
        }

        private static void AddOutward(List<int> t, List<Vector3> v, int a, int b, int c, Vector3 outward)
        {
            Vector3 n = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
            if (n.sqrMagnitude < 1e-12f) return;
            if (Vector3.Dot(n, outward) >= 0f)
            {
                t.Add(a);
                t.Add(b);
                t.Add(c);
            }
            else
            {
                t.Add(a);
                t.Add(c);
                t.Add(b);
            }
        }

        private static void AddAwayFromCore(List<int> t, List<Vector3> v, int a, int b, int c, float core)
        {
            Vector3 centroid = (v[a] + v[b] + v[c]) / 3f;
            AddOutward(t, v, a, b, c, centroid - new Vector3(0f, Mathf.Clamp(centroid.y, -core, core), 0f));
        }
    }
}
