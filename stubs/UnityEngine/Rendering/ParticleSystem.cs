// Stand-in for UnityEngine.ParticleSystem (Unity engine), written for this project: plain, keeps
// its play state and module settings; no particles are simulated (there are never any alive).
// The modules are handles, as in the engine: a copy of ps.main still changes ps.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        Rectangle = 18
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    /// <summary>A value that is a constant or a range of two, as far as this stand-in needs.</summary>
    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin;
        public float constantMax;
        public float curveMultiplier;

        public MinMaxCurve(float constant)
        {
            mode = ParticleSystemCurveMode.Constant;
            constantMin = constant;
            constantMax = constant;
            curveMultiplier = 1f;
        }

        public MinMaxCurve(float min, float max)
        {
            mode = ParticleSystemCurveMode.TwoConstants;
            constantMin = min;
            constantMax = max;
            curveMultiplier = 1f;
        }

        public float constant
        {
            get { return constantMax; }
            set
            {
                constantMin = value;
                constantMax = value;
            }
        }

        public float Evaluate(float time) { return mode == ParticleSystemCurveMode.TwoConstants ? constantMin : constantMax; }

        public float Evaluate(float time, float lerpFactor) { return Mathf.Lerp(constantMin, constantMax, lerpFactor); }

        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] internal float m_Duration = 5f;
        [SerializeField] internal bool m_Looping = true;
        [SerializeField] internal bool m_PlayOnAwake = true;
        [SerializeField] internal float m_SimulationSpeed = 1f;
        [SerializeField] internal int m_MaxParticles = 1000;
        [SerializeField] internal MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] internal MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] internal MinMaxCurve m_StartSize = 1f;
        [SerializeField] internal MinMaxCurve m_StartDelay = 0f;
        [SerializeField] internal Color m_StartColor = Color.white;
        [SerializeField] internal ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] internal bool m_EmissionEnabled = true;
        [SerializeField] internal MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] internal MinMaxCurve m_RateOverDistance = 0f;
        [SerializeField] internal bool m_ShapeEnabled = true;
        [SerializeField] internal ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        [SerializeField] internal float m_ShapeRadius = 1f;
        [SerializeField] internal float m_ShapeAngle = 25f;
        [SerializeField] internal Vector3 m_ShapePosition;
        [SerializeField] internal Vector3 m_ShapeRotation;
        [SerializeField] internal Vector3 m_ShapeScale = Vector3.one;
        [SerializeField] private float m_Time;
        private bool m_Started;
        private bool m_Playing;
        private bool m_Paused;

        public struct MainModule
        {
            internal ParticleSystem m_Owner;

            public float duration { get { return m_Owner.m_Duration; } set { m_Owner.m_Duration = value; } }
            public bool loop { get { return m_Owner.m_Looping; } set { m_Owner.m_Looping = value; } }
            public bool playOnAwake { get { return m_Owner.m_PlayOnAwake; } set { m_Owner.m_PlayOnAwake = value; } }
            public float simulationSpeed { get { return m_Owner.m_SimulationSpeed; } set { m_Owner.m_SimulationSpeed = value; } }
            public int maxParticles { get { return m_Owner.m_MaxParticles; } set { m_Owner.m_MaxParticles = value; } }
            public MinMaxCurve startLifetime { get { return m_Owner.m_StartLifetime; } set { m_Owner.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_Owner.m_StartSpeed; } set { m_Owner.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_Owner.m_StartSize; } set { m_Owner.m_StartSize = value; } }
            public MinMaxCurve startDelay { get { return m_Owner.m_StartDelay; } set { m_Owner.m_StartDelay = value; } }
            public Color startColor { get { return m_Owner.m_StartColor; } set { m_Owner.m_StartColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_Owner.m_SimulationSpace; } set { m_Owner.m_SimulationSpace = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_Owner;

            public bool enabled { get { return m_Owner.m_EmissionEnabled; } set { m_Owner.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_Owner.m_RateOverTime; } set { m_Owner.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_Owner.m_RateOverTime.constant; } set { m_Owner.m_RateOverTime.constant = value; } }
            public MinMaxCurve rateOverDistance { get { return m_Owner.m_RateOverDistance; } set { m_Owner.m_RateOverDistance = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem m_Owner;

            public bool enabled { get { return m_Owner.m_ShapeEnabled; } set { m_Owner.m_ShapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return m_Owner.m_ShapeType; } set { m_Owner.m_ShapeType = value; } }
            public float radius { get { return m_Owner.m_ShapeRadius; } set { m_Owner.m_ShapeRadius = value; } }
            public float angle { get { return m_Owner.m_ShapeAngle; } set { m_Owner.m_ShapeAngle = value; } }
            public Vector3 position { get { return m_Owner.m_ShapePosition; } set { m_Owner.m_ShapePosition = value; } }
            public Vector3 rotation { get { return m_Owner.m_ShapeRotation; } set { m_Owner.m_ShapeRotation = value; } }
            public Vector3 scale { get { return m_Owner.m_ShapeScale; } set { m_Owner.m_ShapeScale = value; } }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color startColor { get; set; }
            public Vector3 rotation3D { get; set; }
            public uint randomSeed { get; set; }
        }

        public MainModule main { get { return new MainModule { m_Owner = this }; } }

        public EmissionModule emission { get { return new EmissionModule { m_Owner = this }; } }

        public ShapeModule shape { get { return new ShapeModule { m_Owner = this }; } }

        // ---- play state ----

        /// <summary>Before any Play or Stop, a system set to play on awake counts as playing.</summary>
        private bool PlayingFlag
        {
            get { return m_Started ? m_Playing : m_PlayOnAwake; }
        }

        private bool Active { get { return gameObject != null && gameObject.activeInHierarchy; } }

        public bool isPlaying { get { return PlayingFlag && !m_Paused && Active; } }

        public bool isEmitting { get { return isPlaying && m_EmissionEnabled; } }

        public bool isPaused { get { return m_Started && m_Paused; } }

        public bool isStopped { get { return !isPlaying && !isPaused; } }

        public bool isAlive { get { return isPlaying; } }

        public int particleCount { get { return 0; } }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float totalTime { get { return m_Time; } }

        public uint randomSeed { get; set; }

        public bool useAutoRandomSeed { get; set; } = true;

        private IEnumerable<ParticleSystem> Affected(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                if (!ps.m_Paused || !ps.m_Started) ps.m_Time = 0f;
                ps.m_Started = true;
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                bool playing = ps.PlayingFlag;
                ps.m_Started = true;
                ps.m_Playing = playing;
                ps.m_Paused = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                ps.m_Started = true;
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Time = 0f;
            }
        }

        public void Clear() { }

        public void Clear(bool withChildren) { }

        public bool IsAlive() { return isPlaying; }

        public bool IsAlive(bool withChildren) { return isPlaying; }

        public void Emit(int count) { }

        public void Simulate(float t) { Simulate(t, true, true); }

        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                ps.m_Time = restart ? t : ps.m_Time + t;
                ps.m_Started = true;
                ps.m_Playing = true;
                ps.m_Paused = true;
            }
        }

        public int GetParticles(Particle[] particles) { return 0; }

        public int GetParticles(Particle[] particles, int size) { return 0; }

        public void SetParticles(Particle[] particles) { }

        public void SetParticles(Particle[] particles, int size) { }
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5
    }

    public class ParticleSystemRenderer : Renderer
    {
        [SerializeField] private ParticleSystemRenderMode m_RenderMode = ParticleSystemRenderMode.Billboard;
        [SerializeField] private float m_MinParticleSize;
        [SerializeField] private float m_MaxParticleSize = 0.5f;
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Material m_TrailMaterial;

        public ParticleSystemRenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public float minParticleSize
        {
            get { return m_MinParticleSize; }
            set { m_MinParticleSize = value; }
        }

        public float maxParticleSize
        {
            get { return m_MaxParticleSize; }
            set { m_MaxParticleSize = value; }
        }

        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Material trailMaterial
        {
            get { return m_TrailMaterial; }
            set { m_TrailMaterial = value; }
        }
    }
}
