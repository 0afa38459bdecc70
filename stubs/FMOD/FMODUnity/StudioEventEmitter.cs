// Stand-in for FMODUnity.StudioEventEmitter (FMOD for Unity), written for this project: plain,
// nothing is heard, but the play state is kept: Play (or the PlayEvent game event) makes an event
// instance at the emitter and starts it with the emitter's Params, Stop (or the StopEvent) stops
// it; SetParameter reaches the playing instance. Events are taken as lasting until stopped.
using UnityEngine;
using FMOD.Studio;

namespace FMODUnity
{
    [AddComponentMenu("FMOD Studio/FMOD Studio Event Emitter")]
    public class StudioEventEmitter : EventHandler
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public bool AllowFadeout = true;
        public bool TriggerOnce;
        public bool Preload;
        public bool OverrideAttenuation;
        public float OverrideMinDistance = -1f;
        public float OverrideMaxDistance = -1f;
        public ParamRef[] Params = new ParamRef[0];

        private EventInstance m_Instance;
        private bool m_HasTriggered;

        public EventInstance EventInstance { get { return m_Instance; } }

        public bool IsActive { get; private set; }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_Instance.isValid())
            {
                RuntimeManager.DetachInstanceFromGameObject(m_Instance);
                m_Instance.stop(STOP_MODE.IMMEDIATE);
                m_Instance.release();
                m_Instance.clearHandle();
            }
            IsActive = false;
        }

        protected override void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (PlayEvent == gameEvent) Play();
            if (StopEvent == gameEvent) Stop();
        }

        public void Play()
        {
            if (TriggerOnce && m_HasTriggered) return;
            if (EventReference.IsNull) return;
            if (!m_Instance.isValid()) m_Instance.clearHandle();
            if (!m_Instance.isValid())
            {
                m_Instance = RuntimeManager.CreateInstance(EventReference);
                RuntimeManager.AttachInstanceToGameObject(m_Instance, transform);
            }
            if (Params != null)
            {
                foreach (ParamRef p in Params)
                {
                    if (p != null) m_Instance.setParameterByName(p.Name, p.Value);
                }
            }
            m_Instance.start();
            IsActive = true;
            m_HasTriggered = true;
        }

        public void Stop()
        {
            IsActive = false;
            if (m_Instance.isValid())
            {
                m_Instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
                m_Instance.release();
                if (!AllowFadeout) m_Instance.clearHandle();
            }
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            if (m_Instance.isValid()) m_Instance.setParameterByName(name, value, ignoreseekspeed);
        }

        public bool IsPlaying()
        {
            if (!m_Instance.isValid()) return false;
            PLAYBACK_STATE state;
            m_Instance.getPlaybackState(out state);
            return state != PLAYBACK_STATE.STOPPED;
        }
    }
}
