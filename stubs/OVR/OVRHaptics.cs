// Stand-in for OVRHaptics (Oculus / Meta XR integration), written for this project: plain, but each
// channel records how many clips were sent to it and what Process handed to the device, so a test
// can see that haptics reached the controllers.
using System.Collections.Generic;
using UnityEngine;

public static class OVRHaptics
{
    public class OVRHapticsChannel
    {
        private readonly List<OVRHapticsClip> m_Pending = new List<OVRHapticsClip>();

        internal OVRHapticsChannel() { }

        /// <summary>How many clips were given to Preempt.</summary>
        public int ClipCount { get; private set; }

        /// <summary>The last clip that OVRHaptics.Process played on the device.</summary>
        public OVRHapticsClip LastPlayedClip { get; private set; }

        /// <summary>How many clips OVRHaptics.Process played on the device.</summary>
        public int PlayedCount { get; private set; }

        /// <summary>Drops what is queued and plays clip next.</summary>
        public void Preempt(OVRHapticsClip clip)
        {
            m_Pending.Clear();
            if (clip == null) return;
            m_Pending.Add(clip);
            ClipCount++;
        }

        internal void Process()
        {
            foreach (OVRHapticsClip clip in m_Pending)
            {
                LastPlayedClip = clip;
                PlayedCount++;
            }
            m_Pending.Clear();
        }

        internal void Reset()
        {
            m_Pending.Clear();
            LastPlayedClip = null;
            ClipCount = 0;
            PlayedCount = 0;
        }
    }

    private static readonly OVRHapticsChannel[] s_Channels;
    public static readonly OVRHapticsChannel LeftChannel;
    public static readonly OVRHapticsChannel RightChannel;

    static OVRHaptics()
    {
        LeftChannel = new OVRHapticsChannel();
        RightChannel = new OVRHapticsChannel();
        s_Channels = new[] { LeftChannel, RightChannel };
        Engine.OnReset += () =>
        {
            foreach (OVRHapticsChannel c in s_Channels) c.Reset();
        };
    }

    /// <summary>Hands the queued clips of each channel to the device.</summary>
    public static void Process()
    {
        foreach (OVRHapticsChannel c in s_Channels) c.Process();
    }
}
