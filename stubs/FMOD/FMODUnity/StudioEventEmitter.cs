// Stand-in for FMODUnity.StudioEventEmitter (FMOD for Unity), written for this project: plain,
// nothing is heard, but the play state is kept: Play (or the PlayEvent game event) makes an event
// instance at the emitter and starts it, Stop (or the StopEvent) stops it; SetParameter reaches the
// playing instance. Events are taken as lasting until stopped.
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

        private EventInstance m_Instance;

        public EventInstance EventInstance { get { return m_Instance; } }

        public bool IsPlaying()
        {
            return m_Instance.isValid() && m_Instance.m_Data.state == PLAYBACK_STATE.PLAYING;
        }

        private void OnDestroy()
        {
            if (m_Instance.isValid())
            {
                m_Instance.stop();
                m_Instance.release();
                m_Instance.clearHandle();
            }
        }

        protected override void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (PlayEvent == gameEvent) Play();
            if (StopEvent == gameEvent) Stop();
        }

        public void Play()
        {
            if (EventReference.IsNull) return;
            if (!m_Instance.isValid()) m_Instance.clearHandle();
            if (!m_Instance.isValid())
            {
                m_Instance = RuntimeManager.CreateInstance(EventReference);
                RuntimeManager.AttachInstanceToGameObject(m_Instance, transform);
            }
            m_Instance.start();
        }

        public void Stop()
        {
            if (m_Instance.isValid())
            {
                m_Instance.stop();
                m_Instance.release();
            }
        }

        public void SetParameter(string name, float value)
        {
            if (m_Instance.isValid()) m_Instance.setParameterByName(name, value);
        }
    }
}
