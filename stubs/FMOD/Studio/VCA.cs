// Stand-in for FMOD.Studio.VCA (FMOD Studio API), written for this project: plain, a VCA found by
// path (RuntimeManager.GetVCA) that keeps its volume; one state per path.
namespace FMOD.Studio
{
    public struct VCA
    {
        internal MixerStrip m_Strip;

        internal VCA(MixerStrip strip) { m_Strip = strip; }

        public bool isValid() { return m_Strip != null; }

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
            finalvolume = volume;
            return m_Strip == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
