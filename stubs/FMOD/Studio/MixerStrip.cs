// Part of the stand-in for the FMOD Studio API, written for this project: the kept state of the
// buses by path, cleared when the host resets the engine.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    internal sealed class MixerStrip
    {
        private static readonly Dictionary<string, MixerStrip> s_Strips = new Dictionary<string, MixerStrip>(StringComparer.OrdinalIgnoreCase);

        static MixerStrip()
        {
            UnityEngine.Engine.OnReset += () => s_Strips.Clear();
        }

        public float volume = 1f;

        /// <summary>The buses found so far, by path.</summary>
        internal static IEnumerable<KeyValuePair<string, MixerStrip>> All { get { return s_Strips; } }

        internal static MixerStrip Get(string path)
        {
            MixerStrip strip;
            if (!s_Strips.TryGetValue(path, out strip))
            {
                strip = new MixerStrip();
                s_Strips[path] = strip;
            }
            return strip;
        }
    }
}
