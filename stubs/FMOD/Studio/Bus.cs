// Stand-in for FMOD.Studio.Bus (FMOD Studio API), written for this project: plain, a mixer bus
// found by path (RuntimeManager.GetBus) that keeps its volume, mute and pause; one state per path.
namespace FMOD.Studio
{
    public struct Bus
    {
        internal MixerStrip m_Strip;

        internal Bus(MixerStrip strip) { m_Strip = strip; }

        public bool isValid() { return m_Strip != null; }

        public RESULT getPath(out string path)
        {
            path = m_Strip == null ? null : m_Strip.path;
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (m_Strip == null) return RESULT.ERR_INVALID_HANDLE;
            m_Strip.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            float final;
            return getVolume(out volume, out final);
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = m_Strip == null ? 0f : m_Strip.volume;
            finalvolume = m_Strip == null ? 0f : (m_Strip.mute ? 0f : m_Strip.volume);
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (m_Strip == null) return RESULT.ERR_INVALID_HANDLE;
            m_Strip.mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = m_Strip != null && m_Strip.mute;
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (m_Strip == null) return RESULT.ERR_INVALID_HANDLE;
            m_Strip.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = m_Strip != null && m_Strip.paused;
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
