// Stand-in for UnityEngine.Audio.AudioMixer, AudioMixerGroup and AudioMixerSnapshot (Unity
// engine), written for this project: plain, keeps the exposed parameters (GetFloat gives back what
// SetFloat stored) and the groups and snapshots it is given.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        [SerializeField] private List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        [SerializeField] private List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        [SerializeField] private AudioMixerGroup m_OutputGroup;
        [SerializeField] private AudioMixerUpdateMode m_UpdateMode = AudioMixerUpdateMode.Normal;

        /// <summary>A mixer with a Master group and a Snapshot, as a new mixer asset has; exposed is the list of its exposed parameter names.</summary>
        public AudioMixer(params string[] exposed)
        {
            name = "AudioMixer";
            AudioMixerGroup master = new AudioMixerGroup(this, "Master");
            m_Groups.Add(master);
            m_Snapshots.Add(new AudioMixerSnapshot(this, "Snapshot"));
            foreach (string p in exposed) m_Parameters[p] = 0f;
        }

        private AudioMixer() { }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get { return m_OutputGroup; }
            set { m_OutputGroup = value; }
        }

        public AudioMixerUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        /// <summary>Stores the value of an exposed parameter (any name is taken here).</summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null) return false;
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && m_Parameters.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && m_Parameters.ContainsKey(name);
        }

        /// <summary>The groups whose path (as "Master/Music") contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> result = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_Groups)
            {
                if (g != null && (string.IsNullOrEmpty(subPath) || g.name.Contains(subPath))) result.Add(g);
            }
            return result.ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot s in m_Snapshots)
            {
                if (s != null && s.name == name) return s;
            }
            return null;
        }

        public AudioMixerGroup AddGroup(string path)
        {
            AudioMixerGroup g = new AudioMixerGroup(this, path);
            m_Groups.Add(g);
            return g;
        }

        public AudioMixerSnapshot AddSnapshot(string name)
        {
            AudioMixerSnapshot s = new AudioMixerSnapshot(this, name);
            m_Snapshots.Add(s);
            return s;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer m_Mixer;

        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            m_Mixer = mixer;
            this.name = name;
        }

        private AudioMixerGroup() { }

        public AudioMixer audioMixer { get { return m_Mixer; } }
    }

    public class AudioMixerSnapshot : Object
    {
        [SerializeField] private AudioMixer m_Mixer;

        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            m_Mixer = mixer;
            this.name = name;
        }

        private AudioMixerSnapshot() { }

        public AudioMixer audioMixer { get { return m_Mixer; } }

        public void TransitionTo(float timeToReach) { }
    }
}
