// Part of the stand-in for UnityEngine.Physics (Unity engine), written for this project: the
// simulation step - rigidbodies move (pending moves, gravity, drag, velocities), then trigger
// overlaps raise OnTriggerEnter / OnTriggerStay / OnTriggerExit as the engine does. It runs after
// each FixedUpdate, once per frame, or on Simulate, as simulationMode says. Bodies are not pushed
// apart and no collision messages are sent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SimulationMode
    {
        FixedUpdate = 0,
        Update = 1,
        Script = 2
    }

    public static partial class Physics
    {
        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        private static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        private static HashSet<TriggerPair> s_Touching = new HashSet<TriggerPair>();

        private struct TriggerPair : IEquatable<TriggerPair>
        {
            public Collider a;
            public Collider b;

            public TriggerPair(Collider x, Collider y)
            {
                bool swap = x.GetInstanceID() > y.GetInstanceID();
                a = swap ? y : x;
                b = swap ? x : y;
            }

            public bool Equals(TriggerPair other) { return ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b); }

            public override bool Equals(object obj) { return obj is TriggerPair && Equals((TriggerPair)obj); }

            public override int GetHashCode() { return a.GetInstanceID() * 486187739 ^ b.GetInstanceID(); }
        }

        static Physics()
        {
            Engine.OnReset += ResetState;
            Engine.OnUpdate += UpdateStep;
        }

        internal static Vector3 gravity { get; set; } = DefaultGravity;

        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;

        private static void ResetState()
        {
            gravity = DefaultGravity;
            simulationMode = SimulationMode.FixedUpdate;
            queriesHitTriggers = true;
            autoSyncTransforms = false;
            lock (s_Colliders) s_Colliders.Clear();
            lock (s_Bodies) s_Bodies.Clear();
            s_Touching = new HashSet<TriggerPair>();
        }

        internal static void Register(Rigidbody body)
        {
            lock (s_Bodies) s_Bodies.Add(body);
        }

        /// <summary>Called by the frame loop after each FixedUpdate.</summary>
        internal static void Step(float dt)
        {
            if (simulationMode == SimulationMode.FixedUpdate) RunStep(dt);
        }

        private static void UpdateStep()
        {
            if (simulationMode == SimulationMode.Update && Time.deltaTime > 0f) RunStep(Time.deltaTime);
        }

        /// <summary>Advances the simulation by step seconds; only when simulationMode is Script.</summary>
        public static void Simulate(float step)
        {
            if (simulationMode != SimulationMode.Script)
            {
                Debug.LogError("Physics.Simulate(...) was called but Physics.simulationMode is not SimulationMode.Script. Set it to Script before calling this function; the simulation was not run.");
                return;
            }
            RunStep(step);
        }

        private static void RunStep(float dt)
        {
            if (dt < 0f || float.IsNaN(dt)) return;
            List<Rigidbody> bodies;
            lock (s_Bodies)
            {
                s_Bodies.RemoveAll(b => b.m_Destroyed);
                bodies = new List<Rigidbody>(s_Bodies);
            }
            foreach (Rigidbody body in bodies)
            {
                if (body.IsLive) body.Step(dt, gravity);
            }
            UpdateTriggers();
        }

        // ---- triggers ----

        /// <summary>
        /// Pairs touching now: a trigger and another collider, at least one of them on a Rigidbody
        /// (not the same one) that detects collisions.
        /// </summary>
        private static HashSet<TriggerPair> TouchingPairs()
        {
            HashSet<TriggerPair> now = new HashSet<TriggerPair>();
            List<Collider> live = LiveColliders();
            bool anyTrigger = false;
            foreach (Collider c in live) anyTrigger |= c.isTrigger;
            if (!anyTrigger) return now;
            int n = live.Count;
            Rigidbody[] bodies = new Rigidbody[n];
            PhysicsShape[] shapes = new PhysicsShape[n];
            bool[] hasShape = new bool[n];
            Bounds[] bounds = new Bounds[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                hasShape[i] = live[i].GetShape(out shapes[i]);
                if (hasShape[i]) bounds[i] = shapes[i].Bounds();
            }
            for (int i = 0; i < n; i++)
            {
                if (bodies[i] == null || !hasShape[i] || !bodies[i].detectCollisions) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || !hasShape[j]) continue;
                    if (bodies[j] != null && j < i) continue;
                    if (!live[i].isTrigger && !live[j].isTrigger) continue;
                    if (bodies[j] != null && (ReferenceEquals(bodies[j], bodies[i]) || !bodies[j].detectCollisions)) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    if (!PhysicsShape.Overlap(shapes[i], shapes[j])) continue;
                    now.Add(new TriggerPair(live[i], live[j]));
                }
            }
            return now;
        }

        private static void UpdateTriggers()
        {
            HashSet<TriggerPair> before = s_Touching;
            HashSet<TriggerPair> now = TouchingPairs();
            s_Touching = now;
            foreach (TriggerPair p in before)
            {
                // a collider that was disabled, deactivated or destroyed while inside leaves without a message
                if (now.Contains(p) || !p.a.IsLive || !p.b.IsLive) continue;
                SendPair(p, "OnTriggerExit");
            }
            foreach (TriggerPair p in now)
            {
                SendPair(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            }
        }

        private static void SendPair(TriggerPair p, string message)
        {
            Send(p.a, p.b, message);
            Send(p.b, p.a, message);
        }

        /// <summary>The message goes to every script of the collider's object and of its Rigidbody's object, disabled ones too.</summary>
        private static void Send(Collider self, Collider other, string message)
        {
            if (Object.IsNull(self) || Object.IsNull(other)) return;
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(go, other, message);
            if (rb != null && rb.gameObject != go) SendTo(rb.gameObject, other, message);
        }

        private static void SendTo(GameObject go, Collider other, string message)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.m_Destroyed) Messages.Call(b, message, other);
            }
        }
    }
}
