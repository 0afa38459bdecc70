// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine), written for this project:
// plain, nothing is animated, but the play state is kept and the time advances with the frames
// while it plays (in game time, unscaled time or only by hand, as its update mode says), at the
// speed of its graph's root, and wraps at the asset's duration as its wrap mode says.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_All = new List<PlayableDirector>();

        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] private DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private double m_InitialTime;
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private double m_Time;
        private PlayState m_State = PlayState.Paused;
        private PlayableGraph m_Graph;
        private Playable m_Root;
        private bool m_WasActive;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableDirector()
        {
            lock (s_All) s_All.Add(this);
        }

        public PlayableAsset playableAsset
        {
            get { return m_PlayableAsset; }
            set
            {
                if (m_PlayableAsset == value) return;
                m_PlayableAsset = value;
                if (m_Graph.IsValid()) RebuildGraph();
            }
        }

        public DirectorWrapMode extrapolationMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public DirectorUpdateMode timeUpdateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public double initialTime { get { return m_InitialTime; } set { m_InitialTime = value; } }

        public double time { get { return m_Time; } set { m_Time = value; } }

        /// <summary>The asset's duration in seconds (0 without an asset).</summary>
        public double duration { get { return m_PlayableAsset == null ? 0.0 : m_PlayableAsset.duration; } }

        public PlayState state { get { return m_State; } }

        /// <summary>The graph, built on first use while the director has an asset; invalid without one and after Stop.</summary>
        public PlayableGraph playableGraph
        {
            get
            {
                if (!m_Graph.IsValid() && m_PlayableAsset != null) RebuildGraph();
                return m_Graph;
            }
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key != null) m_Bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            Object v;
            return key != null && m_Bindings.TryGetValue(key, out v) ? v : null;
        }

        public void ClearGenericBinding(Object key)
        {
            if (key != null) m_Bindings.Remove(key);
        }

        public void RebuildGraph()
        {
            double speed = m_Root.IsValid() ? m_Root.GetSpeed() : 1.0;
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = PlayableGraph.Create(name);
            m_Graph.SetTimeUpdateMode(m_UpdateMode);
            m_Root = m_Graph.AddRoot();
            m_Root.SetSpeed(speed);
            m_Root.SetDuration(duration);
            m_Root.SetTime(m_Time);
            if (m_State == PlayState.Playing) m_Graph.Play();
        }

        public void Play()
        {
            m_WasActive = Active;
            if (!m_Graph.IsValid() && m_PlayableAsset != null) RebuildGraph();
            if (m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
            if (m_Graph.IsValid()) m_Graph.Play();
            if (played != null) played(this);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            m_WrapMode = mode;
            Play(asset);
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            if (m_Graph.IsValid()) m_Graph.Stop();
            if (paused != null) paused(this);
        }

        public void Resume() { Play(); }

        /// <summary>Ends playing: back to the initial time, graph destroyed.</summary>
        public void Stop()
        {
            bool wasPlaying = m_State == PlayState.Playing || m_Graph.IsValid();
            m_State = PlayState.Paused;
            m_Time = m_InitialTime;
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = default(PlayableGraph);
            m_Root = Playable.Null;
            if (wasPlaying && stopped != null) stopped(this);
        }

        /// <summary>Would apply the timeline at the current time: builds the graph, changes nothing else.</summary>
        public void Evaluate()
        {
            if (!m_Graph.IsValid() && m_PlayableAsset != null) RebuildGraph();
            if (m_Root.IsValid()) m_Root.SetTime(m_Time);
        }

        public void DeferredEvaluate() { Evaluate(); }

        // ---- the frames ----

        private bool Active { get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && isActiveAndEnabled; } }

        private void Advance()
        {
            bool active = Active;
            if (active && !m_WasActive && m_PlayOnAwake) Play();
            if (!active && m_WasActive && m_State == PlayState.Playing) Stop();
            m_WasActive = active;
            if (!active || m_State != PlayState.Playing) return;
            double dt;
            switch (m_UpdateMode)
            {
                case DirectorUpdateMode.GameTime: dt = Time.deltaTime; break;
                case DirectorUpdateMode.UnscaledGameTime:
                case DirectorUpdateMode.DSPClock: dt = Time.unscaledDeltaTime; break;
                default: return;
            }
            double speed = m_Root.IsValid() ? m_Root.GetSpeed() : 1.0;
            m_Time += dt * speed;
            double d = duration;
            if (d > 0.0 && !double.IsInfinity(d) && m_Time >= d)
            {
                switch (m_WrapMode)
                {
                    case DirectorWrapMode.Hold: m_Time = d; break;
                    case DirectorWrapMode.Loop: m_Time %= d; break;
                    default: Stop(); return;
                }
            }
            if (m_Root.IsValid()) m_Root.SetTime(m_Time);
        }

        internal static void AdvanceAll()
        {
            PlayableDirector[] all;
            lock (s_All)
            {
                s_All.RemoveAll(d => d.m_Destroyed || (d.m_GameObject != null && d.m_GameObject.m_Destroyed));
                all = s_All.ToArray();
            }
            foreach (PlayableDirector d in all)
            {
                try
                {
                    d.Advance();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetAll()
        {
            lock (s_All) s_All.RemoveAll(d => d.m_Destroyed || (d.m_GameObject != null && d.m_GameObject.m_Destroyed));
        }
    }
}
