/*
 * Plays a bike's sounds, haptics and particle effects. Pickup effects are created through
 * TriggerFx: a bike of the Dark type spawns mine prefabs, while others create the matching Fx
 * entries, each new one replacing the current. The current and previous effects follow the first
 * BikeFxParticleBody object every LateUpdate. Collision sounds are rate-limited separately for
 * wall, ground and bike collisions by collisionSoundReloadTime. Turbo effect instances are created
 * once in Start and only switched on by PlayTurbo.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class BikeFx : JMonoBehaviour
{

    /// <summary>
    /// Last play time for each collision type, indexed like _gameFxEvent. Entries start at 0, so no
    /// collision sound plays until Time.time exceeds the reload time.
    /// </summary>
    private float[] _lastCollisionTime = new float[3];

    private InGameFxEvent[] _gameFxEvent = new InGameFxEvent[]
    {
        InGameFxEvent.WallCollision,
        InGameFxEvent.GroundCollision,
        InGameFxEvent.BikeCollision
    };

    private ISoundManager _soundManager;

    [Serializable]
    public class Fx
    {
        public Pickup type;
        public KeyCode key;
        public PSMeshRendererUpdater effect;
        public float time = 1;
    }
    
    public SimpleAudioEvent outOftrack;
    public SimpleAudioEvent collision;
    public float collisionSoundReloadTime = 1f;
    public SimpleAudioEvent turbo;
    public Transform smallTurboFx;
    public Transform bigTurboFx;

    private Transform _smallTurboFx;
    private Transform _bigTurboFx;
    
    public Meltetor.MineFx mineFx;
    public Meltetor.MineFx mineNeonFx;
    

    
    public List<Fx> effects;

    private PSMeshRendererUpdater _currentEffect;
    private PSMeshRendererUpdater _previousEffect;
    

    private List<GameObject> _target = new List<GameObject>();
    /// <summary>
    /// Cached list of BikeFxParticleBody objects, rebuilt when it is empty or its first entry has
    /// been destroyed.
    /// </summary>
    private List<GameObject> Targets
    {
        get
        {
            if (_target.Count > 0 && _target[0] != null)
            {
                return _target;
            }
            
            _target.Clear();
            foreach (var p in GetComponentsInChildren<BikeFxParticleBody>(true))
            {
                _target.Add(p.gameObject);
            }

            if (_target.Count == 0)
            {
                Debug.LogError("Bike doesn't have a BikeFxParticleBody attached to any gameobject.");
            }
            
            return _target;
        }
    }

    public event Action OnShake;
    public event Action OnTurbo;

    private void LateUpdate()
    {
        // Uses the raw _target count, so effects start following only once Targets has been
        // filled, for example by UpdateMeshEffect in AssignEffect.
        if (_currentEffect && _target.Count > 0)
        {
            _currentEffect.transform.position = Targets[0].transform.position;
        }

        if ( _previousEffect && _target.Count > 0)
        {
            _previousEffect.transform.position = Targets[0].transform.position;
        }
    }

    private void OnDestroy()
    {
        if (_currentEffect)
        {
            Destroy(_currentEffect.gameObject);
        }

        if (_previousEffect)
        {
            Destroy(_previousEffect.gameObject);
        }
    }

    public void Shake()
    {
        OnShake?.Invoke();
    }

    void Start()
    {
        _soundManager = JServices.Get<ISoundManager>();

        UpdateEngineSoundVolume(0);
        EnableEngineSound(false);

        // Both turbo instances are created only when the small prefab is set, and PlayTurbo makes
        // the same check. They are created unparented.
        if (smallTurboFx)
        {
            _smallTurboFx = Instantiate(smallTurboFx);
            _bigTurboFx = Instantiate(bigTurboFx);
            
            _smallTurboFx.gameObject.SetActive(false);
            _bigTurboFx.gameObject.SetActive(false);
        }
    }

    public StudioEventEmitter engineSound;
    public float engineSoundVolumePercentageOnStartLine = 0.5f;

    public void EnableEngineSound(bool state)
    {
        if (engineSound != null)
        {
            engineSound.enabled = state;
        }
    }

    public void UpdateEngineSoundVolume(float value)
    {
        if (engineSound != null)
        {
            // actual value is 0.5 at min speed and 1 at max speed
            engineSound.SetParameter("OppoSpeed", Mathf.Lerp(engineSoundVolumePercentageOnStartLine,1, Mathf.Clamp01(value)));
        }
    }

    public void TriggerFx(Pickup type)
    {
        if (GetComponent<BikeEngine>().currentType == BikeEngine.BikeType.Dark)
        {
            if( type == Pickup.Mine && mineFx!= null ) 
            {
                Instantiate(mineFx);
            }
            if( type == Pickup.NeonCoin && mineNeonFx!= null ) 
            {
                Instantiate(mineNeonFx);
            }
        }
        else
        {
            // Every entry with a matching type is assigned in list order, so only the last one
            // stays current.
            for (var i=0; i<effects.Count; i++)
            {
                if (effects[i].type == type)
                {
                    AssignEffect(effects[i]);        
                }
            }
        }
    }
    
    
    private void AssignEffect(Fx effect)
    {
        // set previous with value of current
        if (_currentEffect != null)
        {
            // The replaced effect is disposed of but still kept as previous, so it keeps following
            // the bike until the next replacement.
            _previousEffect = _currentEffect;
            _currentEffect.Dispose();
        }

        if (effect != null)
        {
            _currentEffect = Instantiate(effect.effect);

            var pss = _currentEffect.gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in pss)
            {
                // A ParticleTimer is added to each particle system of the new effect.
                p.gameObject.AddComponent<ParticleTimer>();
            }
            
            // On a bike's first effect the cached list is still empty, so no position is set here;
            // UpdateMeshEffect fills Targets and LateUpdate moves the effect afterwards.
            if (_target.Count > 0)
            {
                _currentEffect.transform.position = Targets[0].transform.position;
            }

            _currentEffect.UpdateMeshEffect(Targets);
        }
        else
        {
            _currentEffect = null;
        }
    }

    public void PlayOutOfTrack()
    {
        if (outOftrack)
        {
            outOftrack.Play(this.transform);
        }

        // Haptic pulses are sent only for the local main bike, with one OneShot call for false and
        // one for true.
        if (Globals.MainBike.gameObject == gameObject)
        {
            // play haptics
            Haptics.Instance.OneShot(false, 100);
            Haptics.Instance.OneShot(true, 100);
        }
    }
    
    public void PlayTurbo(bool superTurbo)
    {
        if (_smallTurboFx)
        {
            if (superTurbo)
            {
                _bigTurboFx.gameObject.SetActive(true);
            }
            else
            {
                _smallTurboFx.gameObject.SetActive(true);
            }
        }
        
        if (turbo)
        {
            turbo.Play(this.transform);
        }

        OnTurbo?.Invoke();
    }

    /// <summary>
    /// type must be 0, 1 or 2 to index both arrays. With a reload time of 1, a hit at 10.0 plays
    /// and a hit at 10.6 returns false with no sound. Shake fires on every call regardless.
    /// </summary>
    public bool PlayCollisionSound(int type)
    {
        var firstTime = Time.time - _lastCollisionTime[type] > collisionSoundReloadTime;
        if (firstTime)
        {
            if (_soundManager != null)
            {
               _soundManager.Play(_gameFxEvent[type], gameObject);
            }

            _lastCollisionTime[type] = Time.time;
            
            if (Globals.MainBike.gameObject == gameObject)
            {
                // play haptics
                Haptics.Instance.OneShot(false, 60);
                Haptics.Instance.OneShot(true, 60);
            }
        }

        Shake();
        return firstTime;
    }

    [ContextMenu("UnitTestCollisionSound")]
    public void UnitTestCollisionSound()
    {
        collision.Play(transform);
    }


    private float _collisionSoundTime;
    
    public void SoundFx(SimpleAudioEvent clip)
    {
        if (clip)
        {
            clip.Play(this.transform);
        }
    }
}
