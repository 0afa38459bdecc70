// Stand-in for FMOD.Studio.EventInstance (FMOD Studio API), written for this project: plain, nothing
// is heard, but what the game reads back is kept: the playback state (playing from start until
// stop; events are taken as lasting until stopped), parameter values, volume, pitch, pause and 3D
// position. A released instance stays valid until it is stopped, as in FMOD.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public struct EventInstance
    {
        internal sealed class Data
        {
            public string path;
            public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
            public bool released;
            public bool paused;
            public float volume = 1f;
            public float pitch = 1f;
            public ATTRIBUTES_3D attributes;
            public Transform attachedTo;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>(System.StringComparer.OrdinalIgnoreCase);
        }

        internal Data m_Data;

        internal EventInstance(string path)
        {
            m_Data = new Data();
            m_Data.path = path;
        }

        /// <summary>The event's path (or GUID text) this instance was made from.</summary>
        internal string Path { get { return m_Data == null ? null : m_Data.path; } }

        public bool isValid()
        {
            return m_Data != null && !(m_Data.released && m_Data.state == PLAYBACK_STATE.STOPPED);
        }

        public void clearHandle() { m_Data = null; }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = PLAYBACK_STATE.STOPPED;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            state = m_Data.state;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            m_Data.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            float final;
            return getParameterByName(name, out value, out final);
        }

        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = 0f;
            finalvalue = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            m_Data.parameters.TryGetValue(name, out value);
            finalvalue = value;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            float final;
            return getVolume(out volume, out final);
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = 0f;
            finalvolume = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            volume = m_Data.volume;
            finalvolume = m_Data.volume;
            return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.pitch = pitch;
            return RESULT.OK;
        }

        public RESULT getPitch(out float pitch)
        {
            pitch = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            pitch = m_Data.pitch;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = false;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            paused = m_Data.paused;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            m_Data.attributes = attributes;
            return RESULT.OK;
        }

        /// <summary>An instance attached to a game object follows its transform.</summary>
        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = new ATTRIBUTES_3D();
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (m_Data.attachedTo != null) m_Data.attributes = FMODUnity.RuntimeUtils.To3DAttributes(m_Data.attachedTo);
            attributes = m_Data.attributes;
            return RESULT.OK;
        }
    }
}
