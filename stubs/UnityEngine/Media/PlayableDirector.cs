// Stand-in for UnityEngine.Playables.PlayableDirector (Unity engine), written for this project:
// plain, it has no asset and animates nothing, but the play state is kept and the time advances with
// the frames while it plays (in game time, unscaled time or only by hand, as its update mode says).
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_All = new List<PlayableDirector>();

        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] private DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private double m_InitialTime;
        private double m_Time;
        private PlayState m_State = PlayState.Paused;
        private bool m_WasActive;

        public event Action<PlayableDirector> paused;

        public PlayableDirector()
        {
            lock (s_All) s_All.Add(this);
        }

        public DirectorWrapMode extrapolationMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public DirectorUpdateMode timeUpdateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        public double time { get { return m_Time; } set { m_Time = value; } }

        /// <summary>Without an asset there is no graph: an invalid one.</summary>
        public PlayableGraph playableGraph { get { return default(PlayableGraph); } }

        public void Play()
        {
            m_WasActive = Active;
            if (m_State == PlayState.Playing) return;
            m_State = PlayState.Playing;
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            if (paused != null) paused(this);
        }

        /// <summary>Ends playing: back to the initial time.</summary>
        public void Stop()
        {
            m_State = PlayState.Paused;
            m_Time = m_InitialTime;
        }

        /// <summary>Would apply the timeline at the current time: there is none.</summary>
        public void Evaluate() { }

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
            m_Time += dt;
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
