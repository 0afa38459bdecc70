// Stand-in for UnityEngine.AudioClip (Unity engine), written for this project: plain, holds its
// length (samples at a frequency); nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        private AudioClip() { }

        /// <summary>In seconds.</summary>
        internal float length { get { return m_Frequency <= 0 ? 0f : (float)m_Samples / m_Frequency; } }
    }
}
