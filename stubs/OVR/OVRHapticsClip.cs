// Stand-in for OVRHapticsClip (Oculus / Meta XR integration), written for this project: a buffer of
// vibration samples, one byte each.
using System;

public class OVRHapticsClip
{
    public int Count { get; private set; }
    public int Capacity { get; private set; }
    public byte[] Samples { get; private set; }

    public OVRHapticsClip(int capacity)
    {
        Capacity = Math.Max(0, capacity);
        Samples = new byte[Capacity];
    }

    /// <summary>A clip holding the first samplesCount samples (copied).</summary>
    public OVRHapticsClip(byte[] samples, int samplesCount)
    {
        Samples = samples == null ? new byte[0] : (byte[])samples.Clone();
        Capacity = Samples.Length;
        Count = Math.Max(0, Math.Min(samplesCount, Capacity));
    }

    public void WriteSample(byte sample)
    {
        if (Count >= Capacity) return;
        Samples[Count] = sample;
        Count++;
    }

    public void Reset()
    {
        Count = 0;
    }
}
