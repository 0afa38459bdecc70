// Stand-in for UnityEngine.ParticleSystem (Unity engine), written for this project: plain, keeps
// its play state and module settings; no particles are simulated (there are never any alive).
// The modules are handles, as in the engine: a copy of ps.main still changes ps.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] internal bool m_PlayOnAwake = true;
        [SerializeField] internal float m_SimulationSpeed = 1f;
        [SerializeField] internal Vector3 m_ShapeScale = Vector3.one;
        [SerializeField] private float m_Time;
        private bool m_Started;
        private bool m_Playing;
        private bool m_Paused;

        public struct MainModule
        {
            internal ParticleSystem m_Owner;

            public float simulationSpeed { get { return m_Owner.m_SimulationSpeed; } set { m_Owner.m_SimulationSpeed = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem m_Owner;

            public Vector3 scale { get { return m_Owner.m_ShapeScale; } set { m_Owner.m_ShapeScale = value; } }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        public MainModule main { get { return new MainModule { m_Owner = this }; } }

        public ShapeModule shape { get { return new ShapeModule { m_Owner = this }; } }

        // ---- play state ----

        /// <summary>Before any Play or Stop, a system set to play on awake counts as playing.</summary>
        private bool PlayingFlag
        {
            get { return m_Started ? m_Playing : m_PlayOnAwake; }
        }

        public int particleCount { get { return 0; } }

        /// <summary>This system and those of its children.</summary>
        private IEnumerable<ParticleSystem> Affected()
        {
            if (gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play()
        {
            foreach (ParticleSystem ps in Affected())
            {
                if (!ps.m_Paused || !ps.m_Started) ps.m_Time = 0f;
                ps.m_Started = true;
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem ps in Affected())
            {
                bool playing = ps.PlayingFlag;
                ps.m_Started = true;
                ps.m_Playing = playing;
                ps.m_Paused = true;
            }
        }

        internal void Stop()
        {
            foreach (ParticleSystem ps in Affected())
            {
                ps.m_Started = true;
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Time = 0f;
            }
        }

        public int GetParticles(Particle[] particles) { return 0; }
    }

    public class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private float m_MaxParticleSize = 0.5f;

        public float maxParticleSize
        {
            get { return m_MaxParticleSize; }
            set { m_MaxParticleSize = value; }
        }
    }
}
