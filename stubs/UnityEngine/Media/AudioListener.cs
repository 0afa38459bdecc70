// Stand-in for UnityEngine.AudioListener, AudioSettings and AudioReverbZone (Unity engine), written
// for this project: plain, they hold their values; dspTime follows the frames' unscaled time.
namespace UnityEngine
{
    public enum AudioSpeakerMode
    {
        Mono = 1,
        Stereo = 2,
        Quad = 3,
        Surround = 4,
        Mode5point1 = 5,
        Mode7point1 = 6,
        Prologic = 7
    }

    public enum AudioReverbPreset
    {
        Off = 0,
        Generic = 1,
        PaddedCell = 2,
        Room = 3,
        Bathroom = 4,
        Livingroom = 5,
        Stoneroom = 6,
        Auditorium = 7,
        Concerthall = 8,
        Cave = 9,
        Arena = 10,
        Hangar = 11,
        CarpetedHallway = 12,
        Hallway = 13,
        StoneCorridor = 14,
        Alley = 15,
        Forest = 16,
        City = 17,
        Mountains = 18,
        Quarry = 19,
        Plain = 20,
        ParkingLot = 21,
        SewerPipe = 22,
        Underwater = 23,
        Drugged = 24,
        Dizzy = 25,
        Psychotic = 26,
        User = 27
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        /// <summary>While true, sources (except those that ignore it) do not advance.</summary>
        public static bool pause { get; set; }

        public static void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples, 0, samples.Length);
        }

        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            System.Array.Clear(samples, 0, samples.Length);
        }

        internal static void Reset()
        {
            volume = 1f;
            pause = false;
        }
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }

    public static class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }

        public static int outputSampleRate { get { return 48000; } }

        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;

        public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }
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
