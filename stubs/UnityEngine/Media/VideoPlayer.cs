// Stand-in for UnityEngine.Video.VideoPlayer and VideoClip (Unity engine), written for this
// project: plain, nothing is decoded or shown, but the play state is kept and the time advances
// with the frames (in unscaled time, at the playback speed) up to the clip's length.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    internal enum VideoSource
    {
        /// <summary>
        /// Unity's public VideoSource also has Url. This stub defines only VideoClip, so the player
        /// always takes its content from clip.
        /// </summary>
        VideoClip = 0
    }

    public sealed class VideoClip : Object
    {
        [SerializeField] private double m_Length;

        private VideoClip() { }

        /// <summary>
        /// Internal here; in Unity VideoClip.length is public.
        /// </summary>
        internal double length { get { return m_Length; } }
    }

    public sealed class VideoPlayer : Behaviour
    {
        private static readonly List<VideoPlayer> s_All = new List<VideoPlayer>();

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private List<float> m_DirectAudioVolumes = new List<float>();
        private bool m_Playing;
        private bool m_Paused;
        private double m_Time;
        private bool m_WasActive;

        public VideoPlayer()
        {
            lock (s_All) s_All.Add(this);
        }

        // ---- settings ----

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                m_Source = VideoSource.VideoClip;
                m_Time = 0.0;
            }
        }

        /// <summary>
        /// The texture is only kept. No frame is ever drawn into it, whereas Unity renders the
        /// video into this texture.
        /// </summary>
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        /// <summary>
        /// The volume is only stored and clamped. It reaches no audio output, unlike Unity, which
        /// changes the playback volume of that track.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            while (m_DirectAudioVolumes.Count <= trackIndex) m_DirectAudioVolumes.Add(1f);
            m_DirectAudioVolumes[trackIndex] = Mathf.Clamp01(volume);
        }

        // ---- play state ----

        private bool Active { get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && isActiveAndEnabled; } }

        private bool HasContent { get { return m_Source == VideoSource.VideoClip ? m_Clip != null : !string.IsNullOrEmpty(m_Url); } }

        /// <summary>In seconds; 0 for a url (its length is not known here).</summary>
        private double length { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0; } }

        public bool isPlaying { get { return m_Playing && !m_Paused && Active; } }

        public double time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0.0, value); }
        }

        public void Play()
        {
            m_WasActive = Active;
            if (!HasContent || !m_WasActive) return;
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!HasContent) return;
            m_Playing = true;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0.0;
        }

        // ---- the frames ----

        private void Advance(float dt)
        {
            bool active = Active;
            if (active && !m_WasActive && m_PlayOnAwake) Play();
            if (!active && m_WasActive) Stop();
            m_WasActive = active;
            if (!isPlaying) return;
            m_Time += dt * m_PlaybackSpeed;
            double len = length;
            if (len > 0.0 && m_Time >= len)
            {
                if (m_Looping)
                {
                    m_Time %= len;
                }
                else
                {
                    m_Time = len;
                    m_Playing = false;
                }
            }
        }

        internal static void AdvanceAll(float dt)
        {
            VideoPlayer[] all;
            lock (s_All)
            {
                s_All.RemoveAll(v => v.m_Destroyed || (v.m_GameObject != null && v.m_GameObject.m_Destroyed));
                all = s_All.ToArray();
            }
            foreach (VideoPlayer v in all)
            {
                try
                {
                    v.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetAll()
        {
            lock (s_All) s_All.RemoveAll(v => v.m_Destroyed || (v.m_GameObject != null && v.m_GameObject.m_Destroyed));
        }
    }
}
