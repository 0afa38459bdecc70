// Stand-in for UnityEngine.XR.HapticCapabilities (Unity engine), written for this project.
namespace UnityEngine.XR
{
    public struct HapticCapabilities
    {
        public uint numChannels { get; set; }
        public bool supportsImpulse { get; set; }
        public bool supportsBuffer { get; set; }
        public uint bufferFrequencyHz { get; set; }
        public uint bufferMaxSize { get; set; }
        public uint bufferOptimalSize { get; set; }
    }
}
