// Stand-in for UnityEngine.Physics (Unity engine), written for this project: the scene queries
// (raycasts, sphere casts, line casts and overlaps) computed against the box, sphere, capsule and
// mesh colliders of active objects, with layer masks and trigger handling as the engine has them.
// The simulation step is in PhysicsSimulation.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly List<Collider> s_Colliders = new List<Collider>();

        /// <summary>Whether queries report trigger colliders when asked with UseGlobal.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Held only: transforms are always read live here, so there is nothing to sync.</summary>
        public static bool autoSyncTransforms { get; set; }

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

        private static List<RaycastHit> RaycastCore(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d;
            if (!UnitDirection(direction, maxDistance, out d)) return hits;
            float best = maxDistance;
            foreach (var (collider, shape) in Candidates(layerMask, q))
            {
                ShapeHit h;
                if (!shape.Raycast(origin, d, all ? maxDistance : best, out h)) continue;
                RaycastHit hit = RaycastHit.Make(collider, shape, h);
                if (all)
                {
                    hits.Add(hit);
                }
                else if (hits.Count == 0 || h.distance < hits[0].distance)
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
            return RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastCore(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(RaycastCore(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        /// <summary>Every collider the ray enters (one hit each), nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // ---- sphere casts ----

        /// <summary>
        /// Sweeps a sphere. The nearest-hit form leaves out colliders the sphere touches at the
        /// start, as the engine does; the all-hits form reports them with distance 0, point zero
        /// and the normal against the sweep.
        /// </summary>
        private static List<RaycastHit> SphereCastCore(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d;
            if (!UnitDirection(direction, maxDistance, out d) || radius < 0f) return hits;
            float best = maxDistance;
            foreach (var (collider, shape) in Candidates(layerMask, q))
            {
                ShapeHit h;
                bool overlap;
                bool hit = shape.SphereCast(origin, radius, d, all ? maxDistance : best, out h, out overlap);
                if (all)
                {
                    if (overlap) hits.Add(RaycastHit.StartOverlap(collider, d));
                    else if (hit) hits.Add(RaycastHit.Make(collider, shape, h));
                }
                else if (hit && (hits.Count == 0 || h.distance < hits[0].distance))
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
            return First(SphereCastCore(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastCore(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(SphereCastCore(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastCore(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(SphereCastCore(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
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

        private static PhysicsShape QueryBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Obb box = new Obb
            {
                center = center,
                ax = orientation * Vector3.right,
                ay = orientation * Vector3.up,
                az = orientation * Vector3.forward,
                half = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z))
            };
            return PhysicsShape.Box(box);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCore(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>Fills results with up to its length of the colliders found; returns how many it wrote.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapCore(PhysicsShape.Sphere(position, radius), layerMask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCore(QueryBox(center, halfExtents, orientation), layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
        {
            return OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapCore(QueryBox(center, halfExtents, orientation), mask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapCore(PhysicsShape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction).ToArray();
        }
    }
}
