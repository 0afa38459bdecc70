// Stand-in for UnityEngine.AudioSource (Unity engine), written for this project: plain, nothing is
// heard, but the play state is kept: a source plays from activation, when it plays on awake, until it
// is deactivated or its clip's length has passed at its pitch (unless it loops), and a one-shot
// lasts its clip's length; the playback time advances with the frames while the listener is not
// paused.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> s_All = new List<AudioSource>();

        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private bool m_IgnoreListenerPause;
        private bool m_Playing;
        private float m_Time;
        private bool m_WasActive;
        private readonly List<float> m_OneShots = new List<float>();

        public AudioSource()
        {
            lock (s_All) s_All.Add(this);
        }

        // ---- settings ----

        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }

        // ---- play state ----

        private bool Active { get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && isActiveAndEnabled; } }

        /// <summary>Starts the clip when the source has just become active and plays on awake.</summary>
        private void CheckActivation()
        {
            bool active = Active;
            if (active && !m_WasActive && m_PlayOnAwake && m_Clip != null) Play();
            if (!active && m_WasActive)
            {
                // a disabled or deactivated source stops
                m_Playing = false;
                m_OneShots.Clear();
            }
            m_WasActive = active;
        }

        private void Play()
        {
            m_WasActive = Active;
            if (!m_WasActive || m_Clip == null) return;
            m_Time = 0f;
            m_Playing = true;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Active) return;
            m_WasActive = true;
            if (clip.length > 0f) m_OneShots.Add(clip.length);
        }

        // ---- the frames ----

        private void Advance(float dt)
        {
            CheckActivation();
            if (!Active) return;
            if (AudioListener.pause && !m_IgnoreListenerPause) return;
            float step = dt * Mathf.Abs(m_Pitch);
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
            {
                m_OneShots[i] -= step;
                if (m_OneShots[i] <= 0f) m_OneShots.RemoveAt(i);
            }
            if (!m_Playing) return;
            float length = m_Clip == null ? 0f : m_Clip.length;
            m_Time += step;
            if (length <= 0f) return;
            if (m_Time >= length)
            {
                if (m_Loop)
                {
                    m_Time %= length;
                }
                else
                {
                    m_Playing = false;
                    m_Time = 0f;
                }
            }
        }

        internal static void AdvanceAll(float dt)
        {
            AudioSource[] all;
            lock (s_All)
            {
                s_All.RemoveAll(s => s.m_Destroyed || (s.m_GameObject != null && s.m_GameObject.m_Destroyed));
                all = s_All.ToArray();
            }
            foreach (AudioSource s in all) s.Advance(dt);
        }

        internal static void ResetAll()
        {
            lock (s_All) s_All.RemoveAll(s => s.m_Destroyed || (s.m_GameObject != null && s.m_GameObject.m_Destroyed));
        }
    }
}
