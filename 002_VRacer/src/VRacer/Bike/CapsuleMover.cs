/*
 * Moves bike capsules between a current and a predicted future pose while keeping them apart from
 * walls and from each other. DetectCollisions sweeps the end spheres of the main bike's capsule
 * against every other mover's and resolves only the earliest contact. HandleCollision then pulls
 * the future poses of that pair back to the contact time. The static Depenetrate pushes
 * overlapping future poses sideways, treating movers flagged with wallHit, and any mover pushed
 * out of them, as fixed. CapsuleHit separately sweeps a mover's end spheres against scene
 * geometry, and every correction in the class writes to the future transform only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VRacer.Bike
{
    public class CapsuleMover
    {
        /// <summary>
        /// The collider's center, height and radius give the end spheres; the capsule is read along
        /// local z whatever its direction setting.
        /// </summary>
        protected CapsuleCollider _capsule;
        /// <summary>
        /// _current is the pose at the start of the step and _future the pose the mover heads to;
        /// the collision code reads both but only ever moves _future.
        /// </summary>
        protected Transform _current;
        protected Transform _future;

        /// <summary>
        /// Read by the static Depenetrate: a mover with wallHit set is never pushed there, and
        /// other movers are pushed out of it instead.
        /// </summary>
        public bool wallHit;
        public bool bikeHit;
        /// <summary>
        /// Time of the last OnPenetrate event; Depenetrate raises the event at most once per 0.25
        /// seconds.
        /// </summary>
        private float _lastPenetrateTime;

        [UnityEngine.SerializeField]
        protected Vector3 _lastVelocity;

        public CapsuleCollider CapsuleCollider => _capsule;

        /// <summary>
        /// Centre of the end sphere on the side the mover travels towards, offset from the capsule
        /// centre along local z by half the height minus the radius; height 2 and radius 0.5 give
        /// an offset of 0.5.
        /// </summary>
        private Vector3 FrontSphere(Transform t)
        {
            return t.TransformPoint(_capsule.center + DirectionSign * (_capsule.height / 2 - _capsule.radius) * Vector3.forward);
        }

        private Vector3 BackSphere(Transform t)
        {
            return t.TransformPoint(_capsule.center - DirectionSign * (_capsule.height / 2 - _capsule.radius) * Vector3.forward);
        }

        /// <summary>
        /// Positive when the step from current to future position runs along current forward; a
        /// reverse step or a zero step gives -1, which swaps the end that counts as front.
        /// </summary>
        private float DirectionSign => Vector3.Dot(_future.position - _current.position, _current.forward) > 0 ? 1 : -1;

        /// <summary>
        /// Receives the direction of the other mover in degrees, as computed in Depenetrate.
        /// </summary>
        public event Action<float> OnPenetrate;

        public Vector3 GlobalSphere => _current.TransformPoint(_capsule.center);

        /// <summary>
        /// Half the full height, which is the radius of a sphere around the centre that encloses
        /// the whole capsule; used by the broad-phase test.
        /// </summary>
        public float GlobalRadius => _capsule.height / 2;

        public float GlobalTranslation => (_current.position - _future.position).magnitude;

        public Vector3 SphereCenter(bool front, bool future)
        {
            Transform t = future ? _future : _current;
            return front ? FrontSphere(t) : BackSphere(t);
        }

        public float SphereRadius => _capsule.radius;

        public Vector3 Velocity => _lastVelocity;

        /// <summary>
        /// Fraction of the step at which the first contact happens, where 1 means no contact within
        /// the step; reset in DetectCollisions and written by PotentialCollision.Resolve.
        /// </summary>
        public float CollisionPrediction { get; set; }
        public Vector3 CollisionOtherVelocity { get; set; }
        public CapsuleCollider OtherCollider { get; set; }

        /// <summary>
        /// A candidate contact between two movers; t is computed once at construction and is later
        /// set to 2 to discard the pair.
        /// </summary>
        [Serializable]
        private class PotentialCollision
        {
            public CapsuleMover m1, m2;
            public float t;

            public PotentialCollision(CapsuleMover m1, CapsuleMover m2)
            {
                this.m1 = m1;
                this.m2 = m2;
                t = Collision(m1, m2);
            }

            /// <summary>
            /// True when this pair shares at least one mover with the given pair.
            /// </summary>
            public bool Involves(CapsuleMover c1, CapsuleMover c2)
            {
                return m1 == c1 || m1 == c2 || m2 == c1 || m2 == c2;
            }

            /// <summary>
            /// Gives both movers the shared contact time, and each one the other's velocity and
            /// collider.
            /// </summary>
            public void Resolve()
            {
                m1.CollisionPrediction = t;
                m2.CollisionPrediction = t;
                m1.CollisionOtherVelocity = m2.Velocity;
                m1.OtherCollider = m2.CapsuleCollider;
                m2.CollisionOtherVelocity = m1.Velocity;
                m2.OtherCollider = m1.CapsuleCollider;
            }
        }

        /// <summary>
        /// Pulls the future pose back along the step to the contact fraction; with
        /// CollisionPrediction 0.4 the future position ends 40% of the way from the current one,
        /// and the rotation is slerped by the same fraction.
        /// </summary>
        public void HandleCollision()
        {
            bikeHit = CollisionPrediction < 1;
            if (bikeHit)
            {
                _future.position = Vector3.Lerp(_current.position, _future.position, CollisionPrediction);
                _future.rotation = Quaternion.Slerp(_current.rotation, _future.rotation, CollisionPrediction);
            }
        }

        static List<PotentialCollision> potentialCollisions = new List<PotentialCollision>();

        /// <summary>
        /// Conservative broad phase: two movers can touch only if their centres are no farther
        /// apart than both enclosing radii plus both step lengths. For example, radii 1 and 1 with
        /// steps 0.5 and 0.3 give 2.8, so centres 3 apart are rejected.
        /// </summary>
        public bool MayCollide(CapsuleMover other)
        {
            float distance = (GlobalSphere - other.GlobalSphere).magnitude;
            float maxDistance = GlobalRadius + other.GlobalRadius + GlobalTranslation + other.GlobalTranslation;
            return distance - maxDistance <= 0;
        }

        /// <summary>
        /// Sweeps the front end sphere, then the back one, from current to future pose and keeps
        /// the nearer hit. correction points back along that sphere's step by the part not
        /// travelled, and remainingStep is that part as a fraction. For a step of 2 and a
        /// hit.distance of 0.6, hitd is 0.5, correction is 1.5 units backwards and remainingStep is
        /// 0.75.
        /// </summary>
        public bool CapsuleHit(out RaycastHit hit, out Vector3 correction, out float remainingStep, LayerMask mask)
        {
            const float sphereNudge = 0.1f;
            Vector3 origin = FrontSphere(_current);
            Vector3 direction = FrontSphere(_future) - origin;
            Vector3 directionn = direction.normalized;

            correction = Vector3.zero;
            remainingStep = 0;
            // The cast starts sphereNudge behind the sphere and is lengthened by the same amount,
            // so a sphere already touching a surface still reports it; the nudge is then
            // subtracted from hit.distance.
            bool firstHit = Physics.SphereCast(origin - sphereNudge * directionn, _capsule.radius, directionn, out hit, direction.magnitude + sphereNudge, mask);
            if (firstHit)
            {
                float hitd = hit.distance - sphereNudge;
                correction = -(direction.magnitude - hitd) * directionn;
                remainingStep = 1 - hitd / direction.magnitude;
            }

            origin = BackSphere(_current);
            direction = BackSphere(_future) - origin;
            directionn = direction.normalized;
            if (Physics.SphereCast(origin - sphereNudge * directionn, _capsule.radius, directionn, out RaycastHit hit2, direction.magnitude + sphereNudge, mask))
            {
                // Both distances include the same nudge, so comparing them raw still picks the
                // nearer end.
                if (!firstHit || hit2.distance < hit.distance)
                {
                    hit = hit2;
                    float hitd = hit.distance - sphereNudge;
                    correction = -(direction.magnitude - hitd) * directionn;
                    remainingStep = 1 - hitd / direction.magnitude;
                    firstHit = true;
                }
            }
            return firstHit;
        }

        static List<CapsuleMover> _wallHits = new List<CapsuleMover>();
        /// <summary>
        /// Runs up to 10 passes in which each mover not yet fixed is pushed out of the fixed ones.
        /// A mover that gets pushed joins the fixed set, so pushes spread outward from walls
        /// through chains of bikes. Afterwards each mover still unfixed is pushed out of every
        /// other mover, fixed or not, in list order. _wallHits is static, so all calls share it.
        /// </summary>
        public static void Depenetrate(List<CapsuleMover> movers)
        {
            var newHits = false;
            _wallHits.Clear();
            foreach (var m in movers)
            {
                if (m.wallHit)
                {
                    _wallHits.Add(m);
                }
            }
            newHits = true;
            // The pass limit bounds the propagation when pushes keep creating new overlaps.
            int its = 10;
            while (newHits && its > 0)
            {
                newHits = false;
                its--;
                foreach (var m in movers)
                {
                    if (!_wallHits.Contains(m))
                    {
                        foreach (var w in _wallHits)
                        {
                            // Only m is moved; the fixed mover w stays where it is.
                            if (m.Depenetrate(w) && !_wallHits.Contains(m))
                            {
                                newHits = true;
                                _wallHits.Add(m);
                                break;
                            }
                        }
                    }
                }
            }
            foreach (var m in movers)
            {
                if (!_wallHits.Contains(m))
                {
                    foreach (var m2 in movers)
                    {
                        m.Depenetrate(m2);
                    }
                }
            }
        }

        /// <summary>
        /// Tests this mover's future front and back sphere centres against the segment between the
        /// other's future sphere centres, using twice this capsule's radius as the gap. Each
        /// overlap moves this future pose out by the returned vector, converted to local space with
        /// its local y dropped so the bike only slides in its own horizontal plane. The back-sphere
        /// test runs after the first push and sees the moved pose.
        /// </summary>
        public bool Depenetrate(CapsuleMover other)
        {
            if (other == this || !MayCollide(other))
            {
                return false;
            }
            Vector3 s1 = other.SphereCenter(true, true);
            Vector3 s2 = other.SphereCenter(false, true);
            bool hit = false;
            Vector3 result = Vector3.zero;
            Vector3 lastNormal = Vector3.zero;
            if (IntersectCapsule(s2, s1, SphereCenter(true, true), _capsule.radius * 2, out result))
            {
                hit = true;
                lastNormal = _future.InverseTransformVector(result);
                lastNormal.y = 0;
                _future.Translate(lastNormal);
            }
            if (IntersectCapsule(s2, s1, SphereCenter(false, true), _capsule.radius * 2, out result))
            {
                hit = true;
                lastNormal = _future.InverseTransformVector(result);
                lastNormal.y = 0;
                _future.Translate(lastNormal);
            }
            // -lastNormal points from this mover towards the other. Its angle from local forward
            // is signed by its right component, shifted by 90 and wrapped into 0 to 360, so the
            // other mover directly ahead gives 90, on the right 180, behind 270 and on the left 0.
            // Only the last of the two pushes is used.
            if (hit && Time.time - _lastPenetrateTime > 0.25f)
            {
                _lastPenetrateTime = Time.time;
                lastNormal = lastNormal.normalized;
                float angle = Vector3.Angle(-lastNormal, Vector3.forward);
                if (Vector3.Dot(-lastNormal, Vector3.right) < 0) angle = -angle;
                angle += 90;
                if (angle < 0) angle = 360 + angle;
                if (angle >= 360) angle -= 360;
                OnPenetrate?.Invoke(angle);
            }
            return hit;
        }

        /// <summary>
        /// Finds the point of segment s1 to s2 nearest to p; proj below 0 or above 1 means an end
        /// point is nearest. If p is closer than minDist, translate moves p straight away from that
        /// point until the gap is exactly minDist: nearest at the origin, p at (0,0,0.5) and
        /// minDist 1 give (0,0,0.5). With p exactly on the segment the direction is zero, so
        /// translate is zero while the method still returns true.
        /// </summary>
        bool IntersectCapsule(Vector3 s1, Vector3 s2, Vector3 p, float minDist, out Vector3 translate)
        {
            translate = Vector3.zero;
            Vector3 segment = s2 - s1;
            Vector3 pointVector = p - s1;
            float proj = Vector3.Dot(segment, pointVector) / segment.sqrMagnitude;
            if (proj < 0)
            {
                if (pointVector.magnitude < minDist)
                {
                    translate = s1 + minDist * (p - s1).normalized - p;
                    return true;
                }
            }
            else if (proj > 1)
            {
                if ((p - s2).magnitude < minDist)
                {
                    translate = s2 + minDist * (p - s2).normalized - p;
                    return true;
                }
            }
            else
            {
                Vector3 nearest = s1 + proj * segment;
                if ((p - nearest).magnitude < minDist)
                {
                    translate = nearest + minDist * (p - nearest).normalized - p;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Earliest fraction of a step at which two spheres moving linearly from s to e come within
        /// r1 + r2. With v the start offset and r the relative displacement, it solves c t^2 + b t
        /// + a = 0 for |v + r t| = R and returns the smaller root that is not negative. For v =
        /// (3,0,0), R = 1 and r = (-4,0,0): a = 8, b = -24, c = 16 and delta = 64, giving (24 - 8)
        /// / 32 = 0.5.
        /// </summary>
        public static float SweepCollision(Vector3 s1, Vector3 e1, float r1, Vector3 s2, Vector3 e2, float r2)
        {
            float R = r1 + r2;
            Vector3 v = s1 - s2;
            float v1 = v.magnitude;
            float maxdistance = R + (e1 - s1).magnitude + (e2 - s2).magnitude;
            // Sentinels: 10 when the spheres are too far apart to meet, 0 when they already
            // overlap at the start, and 1000 when the roots are missing or both negative,
            // including no relative motion, where delta is 0. Every value above 1 means no contact
            // within the step.
            if (v1 - maxdistance > 0)
                return 10;
            if (v1 <= R)
                return 0;
            Vector3 r = (e1 - s1) - (e2 - s2);
            float a = v.x * v.x + v.y * v.y + v.z * v.z - R * R;
            float b = 2 * (v.x * r.x + v.y * r.y + v.z * r.z);
            float c = r.x * r.x + r.y * r.y + r.z * r.z;
            float delta = b * b - 4 * c * a;
            if (delta > 0)
            {
                float sqrtDelta = Mathf.Sqrt(delta);
                float result1 = (-b - sqrtDelta) / (2 * c);
                float result2 = (-b + sqrtDelta) / (2 * c);
                if (result1 >= 0) return result1;
                if (result2 >= 0) return result2;
            }
            return 1000;
        }
        /// <summary>
        /// Minimum over all four pairings of m1's front or back sphere with m2's front or back
        /// sphere, clamped to 1. The flag named future only picks m2's end; every sweep runs from
        /// the current to the future pose.
        /// </summary>
        public static float Collision(CapsuleMover m1, CapsuleMover m2)
        {
            float minX = 1;
            bool front = true;
            bool future = true;
            minX = SweepCollision(m1.SphereCenter(front, false), m1.SphereCenter(front, true), m1.SphereRadius, m2.SphereCenter(future, false), m2.SphereCenter(future, true), m2.SphereRadius);
            minX = Mathf.Min(1.0f, minX);
            front = false;
            minX = Mathf.Min(minX, SweepCollision(m1.SphereCenter(front, false), m1.SphereCenter(front, true), m1.SphereRadius, m2.SphereCenter(future, false), m2.SphereCenter(future, true), m2.SphereRadius));
            future = false;
            minX = Mathf.Min(minX, SweepCollision(m1.SphereCenter(front, false), m1.SphereCenter(front, true), m1.SphereRadius, m2.SphereCenter(future, false), m2.SphereCenter(future, true), m2.SphereRadius));
            front = true;
            return Mathf.Min(minX, SweepCollision(m1.SphereCenter(front, false), m1.SphereCenter(front, true), m1.SphereRadius, m2.SphereCenter(future, false), m2.SphereCenter(future, true), m2.SphereRadius));
        }


        /// <summary>
        /// Only pairs that include the mover whose collider belongs to Globals.MainBike are swept;
        /// if no mover has that collider, nothing is found and false is returned. Pairs with t
        /// below 1 are sorted ascending and the earliest is resolved. Every later pair shares the
        /// main mover, so Involves discards all of them by setting t to 2, and at most one contact
        /// is resolved per call.
        /// </summary>
        public static bool DetectCollisions(List<CapsuleMover> movers)
        {

            potentialCollisions.Clear();
            CapsuleCollider main = Globals.MainBike.GetComponent<CapsuleCollider>();
            CapsuleMover mainMover = null;
            for (int j = 0; j < movers.Count; j++)
            {
                // Resetting first means movers outside the resolved pair keep 1, so
                // HandleCollision leaves them alone.
                movers[j].CollisionPrediction = 1f;
            }
            for (int i = 0; i < movers.Count; i++)
            {
                if (movers[i].CapsuleCollider == main)
                {
                    mainMover = movers[i];
                    mainMover.CollisionPrediction = 1;
                    for (int j = 0; j < movers.Count; j++)
                    {
                        if (j != i)
                        {
                            CapsuleMover other = movers[j];
                            other.CollisionPrediction = 1f;
                            if (mainMover.MayCollide(other))
                            {
                                var pc = new PotentialCollision(mainMover, other);
                                if (pc.t < 1)
                                {
                                    potentialCollisions.Add(pc);
                                }
                            }
                        }
                    }
                    break;
                }
            }
            potentialCollisions.Sort((x, y) => x.t.CompareTo(y.t));
            bool result = false;
            for (int i = 0; i < potentialCollisions.Count; i++)
            {
                var pc = potentialCollisions[i];
                if (pc.t < 1)
                {
                    for (int j = i + 1; j < potentialCollisions.Count; j++)
                    {
                        if (potentialCollisions[j].Involves(pc.m1, pc.m2))
                        {
                            potentialCollisions[j].t = 2;
                        }
                    }
                    result = true;
                    pc.Resolve();
                }
            }
            // Only the two movers of the resolved pair have a prediction below 1, so only they are
            // pulled back.
            if (result)
            {
                foreach (var m in movers)
                {
                    m.HandleCollision();
                }
            }
            return result;
        }
    }
}
