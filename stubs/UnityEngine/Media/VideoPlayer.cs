// Stand-in for UnityEngine.Video.VideoPlayer and VideoClip (Unity engine), written for this
// project: plain, nothing is decoded or shown, but the play state is kept and the time advances
// with the frames (in unscaled time, at the playback speed) up to the clip's length.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }

    public sealed class VideoClip : Object
    {
        [SerializeField] private double m_Length;
        [SerializeField] private double m_FrameRate = 30.0;
        [SerializeField] private uint m_Width = 1920;
        [SerializeField] private uint m_Height = 1080;
        [SerializeField] private string m_OriginalPath = "";
        [SerializeField] private ushort m_AudioTrackCount = 1;

        /// <summary>A clip of length seconds (the host's call: a clip is an asset in the engine).</summary>
        public VideoClip(string name, double length, double frameRate = 30.0, uint width = 1920, uint height = 1080)
        {
            this.name = name;
            m_Length = length;
            m_FrameRate = frameRate;
            m_Width = width;
            m_Height = height;
        }

        private VideoClip() { }

        public double length { get { return m_Length; } }
        public double frameRate { get { return m_FrameRate; } }
        public ulong frameCount { get { return (ulong)Math.Round(m_Length * m_FrameRate); } }
        public uint width { get { return m_Width; } }
        public uint height { get { return m_Height; } }
        public string originalPath { get { return m_OriginalPath; } }
        public ushort audioTrackCount { get { return m_AudioTrackCount; } }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        private static readonly List<VideoPlayer> s_All = new List<VideoPlayer>();

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_WaitForFirstFrame = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private bool m_SkipOnDrop = true;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private Camera m_TargetCamera;
        [SerializeField] private float m_TargetCameraAlpha = 1f;
        [SerializeField] private Renderer m_TargetMaterialRenderer;
        [SerializeField] private string m_TargetMaterialProperty = "_MainTex";
        [SerializeField] private VideoAspectRatio m_AspectRatio = VideoAspectRatio.FitHorizontally;
        [SerializeField] private VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.AudioSource;
        [SerializeField] private List<float> m_DirectAudioVolumes = new List<float>();
        [SerializeField] private List<bool> m_DirectAudioMutes = new List<bool>();
        private bool m_Playing;
        private bool m_Paused;
        private bool m_Prepared;
        private double m_Time;
        private bool m_WasActive;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event EventHandler seekCompleted;

        public VideoPlayer()
        {
            lock (s_All) s_All.Add(this);
        }

        // ---- settings ----

        public VideoSource source { get { return m_Source; } set { m_Source = value; } }

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                m_Source = VideoSource.VideoClip;
                m_Prepared = false;
                m_Time = 0.0;
            }
        }

        public string url
        {
            get { return m_Url; }
            set
            {
                m_Url = value ?? "";
                m_Source = VideoSource.Url;
                m_Prepared = false;
                m_Time = 0.0;
            }
        }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool waitForFirstFrame { get { return m_WaitForFirstFrame; } set { m_WaitForFirstFrame = value; } }
        public bool isLooping { get { return m_Looping; } set { m_Looping = value; } }
        public bool skipOnDrop { get { return m_SkipOnDrop; } set { m_SkipOnDrop = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = Mathf.Max(0f, value); } }
        public VideoRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public Camera targetCamera { get { return m_TargetCamera; } set { m_TargetCamera = value; } }
        public float targetCameraAlpha { get { return m_TargetCameraAlpha; } set { m_TargetCameraAlpha = value; } }
        public Renderer targetMaterialRenderer { get { return m_TargetMaterialRenderer; } set { m_TargetMaterialRenderer = value; } }
        public string targetMaterialProperty { get { return m_TargetMaterialProperty; } set { m_TargetMaterialProperty = value; } }
        public VideoAspectRatio aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return m_AudioOutputMode; } set { m_AudioOutputMode = value; } }
        public Texture texture { get { return m_TargetTexture; } }

        public ushort audioTrackCount { get { return m_Clip == null ? (ushort)0 : m_Clip.audioTrackCount; } }

        public float GetDirectAudioVolume(ushort trackIndex) { return trackIndex < m_DirectAudioVolumes.Count ? m_DirectAudioVolumes[trackIndex] : 1f; }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            while (m_DirectAudioVolumes.Count <= trackIndex) m_DirectAudioVolumes.Add(1f);
            m_DirectAudioVolumes[trackIndex] = Mathf.Clamp01(volume);
        }

        public bool GetDirectAudioMute(ushort trackIndex) { return trackIndex < m_DirectAudioMutes.Count && m_DirectAudioMutes[trackIndex]; }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
            while (m_DirectAudioMutes.Count <= trackIndex) m_DirectAudioMutes.Add(false);
            m_DirectAudioMutes[trackIndex] = mute;
        }

        // ---- play state ----

        private bool Active { get { return !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && isActiveAndEnabled; } }

        private bool HasContent { get { return m_Source == VideoSource.VideoClip ? m_Clip != null : !string.IsNullOrEmpty(m_Url); } }

        /// <summary>In seconds; 0 for a url (its length is not known here).</summary>
        public double length { get { return m_Source == VideoSource.VideoClip && m_Clip != null ? m_Clip.length : 0.0; } }

        public double frameRate { get { return m_Clip != null ? m_Clip.frameRate : 30.0; } }

        public ulong frameCount { get { return m_Clip != null ? m_Clip.frameCount : 0; } }

        public bool isPrepared { get { return m_Prepared; } }

        public bool isPlaying { get { return m_Playing && !m_Paused && Active; } }

        public bool isPaused { get { return m_Paused; } }

        public bool canSetTime { get { return true; } }

        public double time
        {
            get { return m_Time; }
            set
            {
                m_Time = Math.Max(0.0, value);
                if (seekCompleted != null) seekCompleted(this);
            }
        }

        public long frame
        {
            get { return (long)Math.Floor(m_Time * frameRate); }
            set { time = value / frameRate; }
        }

        public void Prepare()
        {
            if (m_Prepared || !HasContent) return;
            m_Prepared = true;
            if (prepareCompleted != null) prepareCompleted(this);
        }

        public void Play()
        {
            m_WasActive = Active;
            if (!HasContent || !m_WasActive) return;
            Prepare();
            bool resumed = m_Paused;
            m_Playing = true;
            m_Paused = false;
            if (!resumed && started != null) started(this);
        }

        public void Pause()
        {
            if (!HasContent) return;
            Prepare();
            m_Playing = true;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_Time = 0.0;
        }

        public void StepForward()
        {
            m_Paused = true;
            m_Playing = true;
            m_Time += 1.0 / frameRate;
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
                if (loopPointReached != null) loopPointReached(this);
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
