/*
 * Drives FMOD engine audio from a Gears component. Awake finds Gears, looking first in the parents
 * and then in the scene, and hooks engine start and stop. Start attaches the event sounds to gear
 * events unless SetReplay(true) was called before it. Update plays one queued announcement per
 * announceDelay and moves the RPM and speed parameters toward their targets at a capped rate each
 * frame.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class EngineSoundController : JMonoBehaviour
{
    public StudioEventEmitter engine;
    public StudioEventEmitter border;
    public StudioEventEmitter curb;
    public GameObject shield;
    public float maxSpeedChangePerFrame = 10;
    public float maxRpmChangePerFrame = 1000;
    public List<StudioEventEmitter> speedListeners = new List<StudioEventEmitter>();
    public List<EventSound> eventSounds;
    private float _rpmValue = 0;
    private float _speedValue = 0;
    public Transform announceSource;
    public Transform gearsSource;
    public float announceDelay = 1f;
    private Queue<AnnounceEvent> _queue = new Queue<AnnounceEvent>();
    private DateTime _announceTime;
    private ISoundManager _soundManager;
    private Gears _gears;
    private bool _replay = false;
    private bool _engineStarted;


    public void Announce(AnnounceEvent type, bool now)
    {
        // With now set the sound plays at once; otherwise it waits in the queue that Update
        // drains.
        if (now)
        {
            _soundManager.Play(type, announceSource.gameObject);
        }
        else
        {
           _queue.Enqueue(type); 
        }
    }

    public bool OnBorder
    {
        // The write-only setters enable or disable emitter components and ignore any that are
        // null.
        set
        {
            if (border != null)
                border.enabled = value;
        }
    }


    public bool OnCurb
    {
        set
        {
            if (curb != null)
                curb.enabled = value;
        }
    }

    public bool Shield
    {
        set
        {
            if (shield!= null)
                shield.SetActive(value);
        }
    }

    public void SetReplay(bool state)
    {
        _replay = state;
    }
    
    private void Awake()
    {
        _gears =  GetComponentInParent<Gears>();
        
        if (_gears == null)
        {
            _gears = FindObjectOfType<Gears>();
        }
        
        if (_gears != null)
        {
            _gears.OnStart += StartEngine;
            _gears.OnStop += StopEngine;
        }
        if (shield != null)
        {
            shield.SetActive(false);
        }

        OnBorder = false;
        Shield = false;
        OnCurb = false;
        // Setting the time to now makes the first queued announcement wait at least announceDelay
        // after Awake.
        _announceTime = DateTime.Now;
    }

    void Start()
    {
        // The engine is added here, so it gets the Speed parameter as well as RPM.
        speedListeners.Add(engine);
        _soundManager = JServices.Get<ISoundManager>();
        // In replay mode the engine starts at once and no gear event sounds are hooked up.
        if (_replay)
        {
            StartEngine();
            return;
        }
          
        foreach (var sound in eventSounds)
        {
            sound.SetSource(gearsSource);
            if (sound.type == EventSoundType.OnGearUp)
            {
                _gears.OnGearUp += sound.Play;
            }
            if (sound.type == EventSoundType.OnGearDown)
            {
                _gears.OnGearDown += sound.Play;
            }
            if (sound.type == EventSoundType.EngineStart)
            {
                _gears.OnStart += sound.Play;
            }
            if (sound.type == EventSoundType.EngineStop)
            {
                _gears.OnStop += sound.Play;
            }
        }

        
    }
    
    [ContextMenu("StartEngine")]
    void StartEngine()
    {
        _engineStarted = true;
        engine.Play();
    }
    
    [ContextMenu("StopEngine")]
    void StopEngine()
    {
        _engineStarted = false;
        engine.Stop();
    }

    void Update()
    {

        if (_queue.Count > 0)
        {
            
            // At most one announcement plays per announceDelay seconds.
            if (DateTime.Now.Subtract(_announceTime).TotalSeconds > announceDelay)
            {
                Announce(_queue.Dequeue(), true);
                _announceTime = DateTime.Now;
            }
        }
        
        if (_engineStarted)
        {
            // The step is per frame, not per second. Example: with the limit 1000, going from 0 to
            // 9000 takes 9 frames.
            float targetRpm = _gears.NormalizedEngineRPM * 12000;
            if (Mathf.Abs(targetRpm - _rpmValue) > maxRpmChangePerFrame)
            {
                _rpmValue += System.MathF.Sign(targetRpm - _rpmValue) * maxRpmChangePerFrame;
            }
            else
            {
                _rpmValue = targetRpm;
            }
            
            
            // Example: with the limit 10, going from 0 to 75 takes 8 frames: 70 after 7 frames,
            // and then the remaining 5 snaps to the target.
            float targetSpeed = _gears.NormalizedSpeed* 100;
            if (Mathf.Abs(targetSpeed - _speedValue) > maxSpeedChangePerFrame)
            {
                _speedValue += System.MathF.Sign(targetSpeed - _speedValue) * maxSpeedChangePerFrame;
            }
            else
            {
                _speedValue = targetSpeed;
            }

            engine.SetParameter("RPM", _rpmValue);
            foreach (var listener in speedListeners)
            {
                listener.SetParameter("Speed", _speedValue);
            }
           
        }
    }


    /// <summary>
    /// Plays its FMOD event attached to the source when one is set, and otherwise falls back to the
    /// base class Play.
    /// </summary>
    [System.Serializable]
    public class EventSound : SoundClipBase
    {
        public EventSoundType type;
        public EventReference fmodEvent;
        private Transform _src;
        public void SetSource(Transform source)
        {
            _src = source;
        }
        
        public void Play()
        {
            if (!fmodEvent.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(fmodEvent, _src!= null? _src.gameObject : null);
            }
            else
            {
                Play(_src);
            } 
        }
    }

    public enum EventSoundType
    {
        EngineStart,
        OnGearUp,
        OnGearDown,
        EngineStop,
    }

    private void OnDestroy()
    {
        // Removes the handlers added in Start, so Gears no longer calls these sounds after this
        // object is destroyed.
        foreach (var sound in eventSounds)
        {
            if (sound.type == EventSoundType.OnGearUp)
            {
                _gears.OnGearUp -= sound.Play;
            }
            if (sound.type == EventSoundType.OnGearDown)
            {
                _gears.OnGearDown -= sound.Play;
            }
            if (sound.type == EventSoundType.EngineStart)
            {
                _gears.OnStart -= sound.Play;
            }
            if (sound.type == EventSoundType.EngineStop)
            {
                _gears.OnStop -= sound.Play;
            }
        }
    }
}
