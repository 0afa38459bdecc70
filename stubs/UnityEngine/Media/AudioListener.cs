// Stand-in for UnityEngine.AudioListener and AudioReverbZone (Unity engine), written for this
// project: plain, they hold their values.
namespace UnityEngine
{
    public enum AudioReverbPreset
    {
        Generic = 1,
        StoneCorridor = 14
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>While true, sources (except those that ignore it) do not advance.</summary>
        public static bool pause { get; set; }

        internal static void Reset()
        {
            pause = false;
        }
    }

    public sealed class AudioReverbZone : Behaviour
    {
        [SerializeField] private float m_MinDistance = 10f;
        [SerializeField] private float m_MaxDistance = 15f;
        [SerializeField] private AudioReverbPreset m_ReverbPreset = AudioReverbPreset.Generic;

        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
        public AudioReverbPreset reverbPreset { get { return m_ReverbPreset; } set { m_ReverbPreset = value; } }
    }
}
