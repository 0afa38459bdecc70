// Stand-in for UnityEngine.AudioSource (Unity engine), written for this project: plain, nothing is
// heard, but the play state is kept: a source plays from Play (or from activation, when it plays on
// awake) until Stop, or until its clip's length has passed at its pitch (unless it loops); the
// playback time advances with the frames while the listener is not paused.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> s_All = new List<AudioSource>();

        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private int m_Priority = 128;
        [SerializeField] private float m_PanStereo;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private bool m_Spatialize;
        [SerializeField] private float m_ReverbZoneMix = 1f;
        [SerializeField] private float m_DopplerLevel = 1f;
        [SerializeField] private float m_Spread;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [SerializeField] private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        [SerializeField] private bool m_BypassEffects;
        [SerializeField] private bool m_BypassListenerEffects;
        [SerializeField] private bool m_BypassReverbZones;
        [SerializeField] private bool m_IgnoreListenerPause;
        [SerializeField] private bool m_IgnoreListenerVolume;
        private bool m_Playing;
        private bool m_Paused;
        private float m_Time;
        private float m_Delay;
        private bool m_WasActive;
        private readonly List<float> m_OneShots = new List<float>();

        public AudioSource()
        {
            lock (s_All) s_All.Add(this);
        }

        // ---- settings ----

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                m_Time = 0f;
            }
        }

        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }
        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public bool spatialize { get { return m_Spatialize; } set { m_Spatialize = value; } }
        public float reverbZoneMix { get { return m_ReverbZoneMix; } set { m_ReverbZoneMix = Mathf.Clamp(value, 0f, 1.1f); } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); } }
        public float spread { get { return m_Spread; } set { m_Spread = Mathf.Clamp(value, 0f, 360f); } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = Mathf.Max(0f, value); } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = Mathf.Max(m_MinDistance, value); } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }
        public bool bypassEffects { get { return m_BypassEffects; } set { m_BypassEffects = value; } }
        public bool bypassListenerEffects { get { return m_BypassListenerEffects; } set { m_BypassListenerEffects = value; } }
        public bool bypassReverbZones { get { return m_BypassReverbZones; } set { m_BypassReverbZones = value; } }
        public bool ignoreListenerPause { get { return m_IgnoreListenerPause; } set { m_IgnoreListenerPause = value; } }
        public bool ignoreListenerVolume { get { return m_IgnoreListenerVolume; } set { m_IgnoreListenerVolume = value; } }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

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
                m_Paused = false;
                m_OneShots.Clear();
            }
            m_WasActive = active;
        }

        public bool isPlaying
        {
            get
            {
                CheckActivation();
                return Active && ((m_Playing && !m_Paused) || m_OneShots.Count > 0);
            }
        }

        public bool isVirtual { get { return false; } }

        /// <summary>The playback position in seconds.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public int timeSamples
        {
            get { return m_Clip == null ? 0 : Mathf.FloorToInt(m_Time * m_Clip.frequency); }
            set { time = m_Clip == null ? 0f : (float)value / m_Clip.frequency; }
        }

        public void Play() { PlayDelayed(0f); }

        /// <summary>delay in samples at 44.1 kHz, as in the engine.</summary>
        public void Play(ulong delay) { PlayDelayed(delay / 44100f); }

        public void PlayDelayed(float delay)
        {
            m_WasActive = Active;
            if (!m_WasActive || m_Clip == null) return;
            if (!m_Paused) m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Delay = Mathf.Max(0f, delay);
        }

        public void PlayScheduled(double time) { PlayDelayed((float)(time - AudioSettings.dspTime)); }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_Delay = 0f;
            m_OneShots.Clear();
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void UnPause()
        {
            if (m_Playing) m_Paused = false;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Active) return;
            m_WasActive = true;
            if (clip.length > 0f) m_OneShots.Add(clip.length);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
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
            if (!m_Playing || m_Paused) return;
            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                if (m_Delay > 0f) return;
                step = -m_Delay * Mathf.Abs(m_Pitch);
                m_Delay = 0f;
            }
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
