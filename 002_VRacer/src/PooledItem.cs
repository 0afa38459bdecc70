/*
 * Deactivates a pooled effect once lifeSpan seconds of race time have passed since it was enabled,
 * or as soon as no race timer exists, and puts it back under the parent it had when it first
 * started. On every enable it also clamps the max particle size of all child particle renderers,
 * with a looser clamp when the ui state machine is in any state other than none.
 */
using UnityEngine;
using Meltetor.StateMachines;
using System.Collections.Generic;

public class PooledItem : MonoBehaviour
{
    public float        lifeSpan;
    public static float maxParticleSize = 0.1f;
    public static float replaySizeMultiplier = 10;

    private float       _startTime;
    private Transform   _parent;
    private StateMachine _sm;

    private void Awake()
    {
        // Awake runs before OnEnable, so the state machine is ready for the first clamp.
        _sm = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
    }

    private void OnEnable()
    {
        // Race time, not frame time, drives the lifespan; without a running timer the start time
        // is 0.
        _startTime = JMonoSingleton<TimeManager>.Exists && 
                     JMonoSingleton<TimeManager>.Instance.TimerExists ? 
                     JMonoSingleton<TimeManager>.Instance.CurrentRaceTime : 0;

        ForceMaxParticleSize();
    }

    void Start()
    {
        // Captured once, since Start runs only after the first enable; any later reparenting is
        // undone when the item deactivates.
        _parent = transform.parent;
    }

    void Update()
    {
        if ( !JMonoSingleton<TimeManager>.Exists )
            return;

        if ( !JMonoSingleton<TimeManager>.Instance.TimerExists || JMonoSingleton<TimeManager>.Instance.CurrentRaceTime > _startTime + lifeSpan )
        {
            gameObject.SetActive( false );
            transform.SetParent( _parent );
        }
    }

    [ContextMenu("ForceMaxParticleSize")]
    private void ForceMaxParticleSize()
    {
        foreach ( ParticleSystem ps in GetComponentsInChildren<ParticleSystem>( true ) )
        {
            var renderer = ps.gameObject.GetComponent<ParticleSystemRenderer>();

            if ( renderer != null )
            {
                // Each renderer's own size is cached the first time it is seen, so later enables
                // clamp against the original value, not an already clamped one.
                if ( !_defaultSize.TryGetValue( renderer, out var defaultSize ) )
                {
                    defaultSize = renderer.maxParticleSize;
                    _defaultSize[renderer] = defaultSize;
                }

                // With the default statics and an original size of 0.5: in state none the size
                // becomes min(0.5, 0.1) = 0.1; in any other state min(0.5, 10 × 0.1) = 0.5.
                float multiplier = ( _sm.CurrentStateId == "none" ? 1 : replaySizeMultiplier);
                renderer.maxParticleSize = Mathf.Min(defaultSize, multiplier * maxParticleSize);
            }

        }
    }

    private Dictionary<ParticleSystemRenderer, float> _defaultSize = new Dictionary<ParticleSystemRenderer, float>();
}
