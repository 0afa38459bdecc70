// Stand-in for UnityEngine.AudioClip (Unity engine), written for this project: plain, holds its
// format and its sample data (GetData gives back what SetData stored); nothing is heard.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Channels = 1;
        [SerializeField] private int m_Frequency = 44100;
        [SerializeField] private bool m_Stream;
        [SerializeField] private AudioClipLoadType m_LoadType = AudioClipLoadType.DecompressOnLoad;
        [SerializeField] private bool m_LoadInBackground;
        /// <summary>Interleaved samples, channels per frame; made on first use.</summary>
        [SerializeField] private float[] m_Data;
        private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        private AudioClip() { }

        /// <summary>lengthSamples is per channel, as in the engine.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples <= 0) throw new ArgumentException("Length must be greater than zero.");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Stream = stream;
            return clip;
        }

        /// <summary>In seconds.</summary>
        public float length { get { return m_Frequency <= 0 ? 0f : (float)m_Samples / m_Frequency; } }

        public int samples { get { return m_Samples; } }

        public int channels { get { return m_Channels; } }

        public int frequency { get { return m_Frequency; } }

        public bool ambisonic { get { return false; } }

        public AudioClipLoadType loadType { get { return m_LoadType; } }

        public bool loadInBackground { get { return m_LoadInBackground; } }

        public bool preloadAudioData { get { return true; } }

        public AudioDataLoadState loadState { get { return m_LoadState; } }

        public bool LoadAudioData()
        {
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            m_LoadState = AudioDataLoadState.Unloaded;
            return true;
        }

        private float[] Data
        {
            get
            {
                int n = m_Samples * m_Channels;
                if (m_Data == null || m_Data.Length != n) m_Data = new float[n];
                return m_Data;
            }
        }

        /// <summary>Fills data (interleaved) from sample frame offsetSamples on, wrapping round at the end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Samples == 0) return false;
            float[] src = Data;
            int start = (offsetSamples % m_Samples) * m_Channels;
            if (start < 0) start += src.Length;
            for (int i = 0; i < data.Length; i++) data[i] = src[(start + i) % src.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Samples == 0) return false;
            if (offsetSamples < 0 || offsetSamples >= m_Samples) throw new ArgumentException("AudioClip.SetData: offset out of range");
            float[] dst = Data;
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++) dst[(start + i) % dst.Length] = data[i];
            return true;
        }
    }
}
