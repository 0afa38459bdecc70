// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine), written for this project: plain, keeps
// the values SetFloat gives its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        private AudioMixer() { }

        /// <summary>Stores the value of an exposed parameter (any name is taken here).</summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null) return false;
            m_Parameters[name] = value;
            return true;
        }
    }
}
