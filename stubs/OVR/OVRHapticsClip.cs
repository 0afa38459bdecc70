// Stand-in for OVRHapticsClip (Oculus / Meta XR integration), written for this project: a buffer of
// vibration samples, one byte each.
using System;

public class OVRHapticsClip
{
    public byte[] Samples { get; private set; }

    public OVRHapticsClip(int capacity)
    {
        Samples = new byte[Math.Max(0, capacity)];
    }

    /// <summary>A clip holding the samples (copied).</summary>
    public OVRHapticsClip(byte[] samples, int samplesCount)
    {
        Samples = samples == null ? new byte[0] : (byte[])samples.Clone();
    }
}
