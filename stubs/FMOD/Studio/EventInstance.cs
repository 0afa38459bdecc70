// Stand-in for FMOD.Studio.EventInstance (FMOD Studio API), written for this project: plain, nothing
// is heard, but the playback state (playing from start until stop; events are taken as lasting until
// stopped), the parameter values and the object it is attached to are kept. A released instance
// stays valid until it is stopped, as in FMOD. Instances are listed for the host (EngineHost.Sound).
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public struct EventInstance
    {
        internal sealed class Data
        {
            internal static readonly List<Data> s_All = new List<Data>();

            static Data()
            {
                UnityEngine.Engine.OnReset += () => s_All.Clear();
            }

            public string path;
            public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
            public bool released;
            public Transform attachedTo;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>(System.StringComparer.OrdinalIgnoreCase);
        }

        internal Data m_Data;

        internal EventInstance(string path)
        {
            m_Data = new Data();
            m_Data.path = path;
            Data.s_All.Add(m_Data);
        }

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

        public RESULT stop()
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

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            return m_Data.parameters.TryGetValue(name ?? "", out value) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }

        public RESULT setParameterByName(string name, float value)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            m_Data.parameters[name] = value;
            return RESULT.OK;
        }
    }
}
