// Stand-in for FMOD.Studio.Bus (FMOD Studio API), written for this project: plain, a mixer bus
// found by path (RuntimeManager.GetBus) that keeps its volume; one state per path.
namespace FMOD.Studio
{
    public struct Bus
    {
        internal MixerStrip m_Strip;

        internal Bus(MixerStrip strip) { m_Strip = strip; }

        public RESULT setVolume(float volume)
        {
            if (m_Strip == null) return RESULT.ERR_INVALID_HANDLE;
            m_Strip.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = m_Strip == null ? 0f : m_Strip.volume;
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
