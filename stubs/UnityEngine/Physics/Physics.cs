// Stand-in for UnityEngine.Physics (Unity engine), written for this project: the scene queries
// (raycasts, sphere casts and sphere overlaps) computed against the box, sphere, capsule and
// mesh colliders of active objects, with layer masks and trigger handling as the engine has them.
// The simulation step is in PhysicsSimulation.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Ignore = 1, which this stub lacks; if a caller casts 1 to this type,
    /// Candidates still leaves triggers out, because it treats every value other than Collide and
    /// UseGlobal that way.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Collide = 2
    }

    public static partial class Physics
    {
        internal const int IgnoreRaycastLayer = 1 << 2;
        internal const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        internal const int AllLayers = ~0;

        private static readonly List<Collider> s_Colliders = new List<Collider>();

        /// <summary>Whether queries report trigger colliders when asked with UseGlobal.</summary>
        internal static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Held only: transforms are always read live here, so there is nothing to sync.</summary>
        public static bool autoSyncTransforms { get; set; }

        /// <summary>
        /// Empty in this stub, unlike Unity, where this call pushes pending Transform changes into
        /// the physics scene; here the shapes are read from transforms at query time.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        internal static void Register(Collider c)
        {
            lock (s_Colliders) s_Colliders.Add(c);
        }

        /// <summary>The colliders a query sees, with their world shapes.</summary>
        private static List<(Collider collider, PhysicsShape shape)> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            List<(Collider, PhysicsShape)> result = new List<(Collider, PhysicsShape)>();
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << (c.gameObject.layer & 31))) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                PhysicsShape shape;
                if (c.GetShape(out shape)) result.Add((c, shape));
            }
            return result;
        }

        /// <summary>Enabled colliders on active objects; forgets destroyed ones.</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            lock (s_Colliders)
            {
                s_Colliders.RemoveAll(c => c.m_Destroyed);
                foreach (Collider c in s_Colliders)
                {
                    if (c.IsLive) result.Add(c);
                }
            }
            return result;
        }

        private static bool UnitDirection(Vector3 direction, float maxDistance, out Vector3 unit)
        {
            float len = direction.magnitude;
            unit = len > 1e-12f ? direction / len : Vector3.zero;
            return len > 1e-12f && maxDistance >= 0f && !float.IsNaN(maxDistance);
        }

        // ---- raycasts ----

        private static List<RaycastHit> RaycastCore(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d;
            if (!UnitDirection(direction, maxDistance, out d)) return hits;
            float best = maxDistance;
            foreach (var (collider, shape) in Candidates(layerMask, q))
            {
                ShapeHit h;
                if (!shape.Raycast(origin, d, best, out h)) continue;
                RaycastHit hit = RaycastHit.Make(collider, shape, h);
                if (hits.Count == 0 || h.distance < hits[0].distance)
                {
                    hits.Clear();
                    hits.Add(hit);
                    best = h.distance;
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastCore(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(RaycastCore(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        // ---- sphere casts ----

        /// <summary>
        /// Sweeps a sphere. Colliders the sphere touches at the start are left out, as the engine
        /// does.
        /// </summary>
        private static List<RaycastHit> SphereCastCore(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d;
            if (!UnitDirection(direction, maxDistance, out d) || radius < 0f) return hits;
            float best = maxDistance;
            foreach (var (collider, shape) in Candidates(layerMask, q))
            {
                ShapeHit h;
                bool overlap;
                bool hit = shape.SphereCast(origin, radius, d, best, out h, out overlap);
                if (hit && (hits.Count == 0 || h.distance < hits[0].distance))
                {
                    hits.Clear();
                    hits.Add(RaycastHit.Make(collider, shape, h));
                    best = h.distance;
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(SphereCastCore(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(SphereCastCore(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        // ---- overlaps ----

        private static List<Collider> OverlapCore(PhysicsShape query, int layerMask, QueryTriggerInteraction q)
        {
            List<Collider> found = new List<Collider>();
            foreach (var (collider, shape) in Candidates(layerMask, q))
            {
                if (PhysicsShape.Overlap(query, shape)) found.Add(collider);
            }
            return found;
        }

        /// <summary>Fills results with up to its length of the colliders found; returns how many it wrote.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapCore(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction), results);
        }
    }
}
