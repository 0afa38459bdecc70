/*
 * Routes game haptics to two outputs. The first is a per-hand backend chosen once in Start; it
 * receives the enable state, continuous rumble strengths and timed one-shots, and is ticked every
 * frame. The second is bHaptics, where each Event member's name is the event id passed to
 * BhapticsLibrary. Enable and SetContinuous keep their own state alongside what they forward, and
 * Clear resets both outputs together. Update and LateUpdate forward to the backend and rely on
 * Start having assigned it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bhaptics.SDK2;

namespace Meltetor.VR
{
    public class Haptics : JMonoSingleton<Haptics>
    {
        public enum Type
        {
            Oculus,
            Generic,
            LeftAndRight
        }

        public enum HapticsSupport
        {
            Always,
            NotInEditor,
            VROnly
        }

        public enum Event
        {
            button_touch_right,
            button_touch_left,
            grab_figures_on_menu_right,
            grab_figures_on_menu_left,
            landing_from_air,
            countdown_3,
            countdown_2,
            countdown_1,
            countdown_go,
            bike_speed_zero_rumble,
            upward_slope,
            falling,
            bike_move_forward_rumble,
            rumble_on_stone_and_grass_area,
            bike_crash_light_direction,
            bike_crash_light_base,
            hitting_hard_wall,
            hit_by_mine,
            blocking_mine_while_on_shield,
            blocking_back_missile_while_on_shield,
            bike_gets_blown_up_and_get_reset,
            get_hit_by_projectile,
            get_hit_by_missile,
            bike_flame,
            leaning_towards_right,
            leaning_towards_left,
            putting_on_shield,
            absorbing_weapons_as_energy,
            going_over_boost_tile,
            going_over_item_tile,
            brake,
            accelerate,
            deploy_mine,
            shooting_missle,
            finish_racing_rank1,
            gacha_win,
            finish_race,
            game_start,
            AirCtrlLDown,
            BikeHitShoulder,
            BikeImpulseBackwards,
            BikeImpulseForward,
            BikeLeaningLeft,
            BikeLeaningRight,
            BikeMineExplosion,
            BikeMissileExplosion,
            BikeShieldMine,
            BikeShieldMissileEMP,
            Collision,
            EngineRumbleSoft,
            Fall,
            GameEvent_Explode,
            HoverL,
            HoverR,
            MineReleased,
            MissileLaunched,
            PickupCollected,
            RacePodium,
            RaceWin,
            ShieldActivated,
            TouchL,
            TouchR,
            UI_Accept,
            UI_LetsGo,
            VR_impactBikeToBike,
            VR_impactHard,
            VR_impactMedium,
            Win,
            WindSound
        }

        public Type type = Type.Generic;
        public bool noHapticsInEditor = true;
        public HapticsSupport support;
        public float defaultOneShotTime = 0.05f;
        
        private HapticsImplementation _implementation;
        /// <summary>
        /// One toggle per caller slot. The backend is enabled only while every slot is true, so
        /// with both starting false nothing is enabled until each slot has passed true.
        /// </summary>
        [SerializeField] private bool[] enableToggles = new bool[2];
        /// <summary>
        /// Last requested continuous strength per hand, with index 0 for left and 1 for right. It
        /// is recorded even when a zero time scale sends 0 to the backend.
        /// </summary>
        [SerializeField] private int[] _continuous = new int[2];
        
        /// <summary>
        /// Intensity each changing-intensity loop was last started with. An event is absent when it
        /// is not tracked or was set to zero.
        /// </summary>
        private Dictionary<Event, float> _loopWithIntensity = new Dictionary<Event, float>();

        [Header("Debug bHaptics")]
        [SerializeField] private bool _debugSingleEvent;
        [SerializeField] private List<Event> _toDebug;
        [SerializeField] private List<float> _intensity;

        public enum Strength
        {
            None = 0,
            Low = 30,
            Medium = 60,
            High = 100
        }
        
        /// <summary>
        /// Stores this slot, then ANDs all slots, so {true, false} gives false. With the default
        /// array size, index must be 0 or 1. Before Start assigns a backend, the combined value is
        /// computed but not forwarded.
        /// </summary>
        public void Enable(int index, bool state)
        {
            enableToggles[index] = state;
            var value = true;
            foreach (var b in enableToggles) value &= b;
            if (_implementation != null) _implementation.Enable(value);
        }

        public void SetContinuous(bool left, int strength)
        {
            // A zero time scale sends 0 so rumble stops while paused.
            if (_implementation != null) _implementation.SetContinuous(left, Time.timeScale > 0 ? strength : 0);
            _continuous[left ? 0 : 1] = strength;
        }

        public void OneShot(bool left, int strength, float time = 0)
        {
            // A non-positive time, including the default 0, falls back to defaultOneShotTime.
            var t = time > 0 ? time : defaultOneShotTime;
            if (_implementation != null) _implementation.OneShot(left, strength, t);
        }

        public void Clear()
        {
            // Stops every bHaptics event and drops loop tracking so later changing-intensity calls
            // start fresh. It then zeroes both hands and ticks the backend at once instead of
            // waiting for the next frame.
            BhapticsLibrary.StopAll();
            _loopWithIntensity.Clear();
            SetContinuous(false, 0);
            SetContinuous(true, 0);
            Update();
        }

        void Start()
        {
            // The NoHaptics default stays in place when either support check returns early, so
            // Update and LateUpdate have a backend once Start has run.
            _implementation = new NoHaptics();
            if (Application.isEditor && support == HapticsSupport.NotInEditor) return;
            if (!VRInput.isVR && support == HapticsSupport.VROnly) return;
            if (type == Type.Oculus)
            {
                try
                {
                    _implementation = new OculusHaptics();
                }
                catch (Exception e)
                {
                    // A failing Oculus constructor falls back to the generic backend instead of
                    // leaving NoHaptics.
                    JLog("Couldn't start Oculus Haptics: " + e.Message);
                    _implementation = new GenericHaptics();
                }
            }
            else
            {
                _implementation = new GenericHaptics();
            }
            JLog("Haptics:" + _implementation?.GetType());
        }

        public void Update()
        {
            _implementation.Update();
        }

        private void LateUpdate()
        {
            _implementation.LateUpdate();
        }

        public void PlayOneShot(Event evt, float intensity = 1f, float angleX = 0)
        {
            if (_debugSingleEvent && !_toDebug.Contains(evt)) return;
            
            BhapticsLibrary.PlayParam(evt.ToString(),
                intensity, 1f, angleX, 0
            );
        }
        
        public void PlayLoop(Event evt, float intensity = 1f, float angleX = 0, bool intensityWillChange = false)
        {
            // Tracked mode restarts a loop only when its rounded intensity changes, so callers can
            // pass a value every frame without restarting the pattern each time.
            if (intensityWillChange)
            {
                // check if intensity has change
                if (_loopWithIntensity.TryGetValue(evt, out var prevIntensity))
                {
                    // Rounds to steps of 0.05: 0.63 gives RoundToInt(12.6) = 13, i.e. 0.65, and a
                    // drift to 0.64 (12.8 rounds to 13) keeps the running loop. The first start
                    // stores its value unrounded, so an equal later input can still restart once.
                    intensity = Mathf.RoundToInt(intensity * 20f) / 20f;
                    
                    if (Mathf.Abs(prevIntensity - intensity) > 0)
                    {
                        // stop previous
                        StopLoop(evt);
                        
                        // start a new one
                        if (intensity > 0)
                        {
                            BhapticsLibrary.PlayLoop(evt.ToString(), 
                                intensity, 1f, angleX, 0, 100, 1000
                            );
                            _loopWithIntensity[evt] = intensity;
                        }
                        else
                        {
                            // After stopping, a zero or negative intensity ends tracking, so the
                            // next positive value takes the start-new path below.
                            _loopWithIntensity.Remove(evt);
                        }
                    }
                        
                   return;
                }
                
                // start new
                if (intensity > 0)
                {
                    BhapticsLibrary.PlayLoop(evt.ToString(), 
                        intensity, 1f, angleX, 0, 100, 1000
                    );
                    _loopWithIntensity[evt] = intensity;
                }
            }
            else
            {
                // Untracked mode restarts the loop on every call and records nothing in the
                // dictionary.
                StopLoop(evt);
                
                BhapticsLibrary.PlayLoop(evt.ToString(), 
                    intensity, 1f, angleX, 0, 100, 1000
                );
            }
        }

        public void StopLoop(Event evt)
        {
            BhapticsLibrary.StopByEventId(evt.ToString());
        }        
    }
}
