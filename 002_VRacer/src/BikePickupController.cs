/*
 * Tracks one bike's combat state: the held weapon and its HUD, the timed shield, the energy level
 * with its out-of-energy explosion and respawn, and which homing-missile launchers are engaging or
 * locked on to it. In Update, player input fires through PickupManager.UseWeapon or spends the
 * held weapon on an energy refill. Energy changes are requested through SetNetworkEnergy, which
 * passes the value to PickupManager.EnergyNetwork. The stored value only changes in SetEnergy.
 * Lock notifications from launchers fill two lists, and their combined state is raised through
 * OnEngagedChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class BikePickupController : JMonoBehaviour {
    public PickupTypeData pickupTypeData;
    public GameObject turboParticle;
    public GameObject shieldActive;
    public Image hudWeaponIcon;
    public Text hudAmmoCounter;
    public GameObject smokeEffect;
    private GameObject _smoke;
    public GameObject hudMissileTarget;
    public GameObject hudLaserTarget;
    /// <summary>
    /// The HUD shows ammo as "ammo / totalAmmo" only while ammo is positive. RefreshHud zeroes
    /// totalAmmo for any weapon other than Laser.
    /// </summary>
    public int ammo;
    public int totalAmmo;
    /// <summary>
    /// When true, DoReset leaves the weapon in place and the energy key no longer trades it for a
    /// refill. The MineAttack explosion sequence clears it before ending the race.
    /// </summary>
    public bool keepWeaponWhenEmpty;

    private List<RawImage> _hudWeaponGizmoIcon = new List<RawImage>();
    private float _useWeaponTime;
    public float reloadTime = 0.5f;

    private Sequence _shieldSequence;
    private BikeEngine _bike;

    /// <summary>
    /// Launcher identifiers reported by NotifyLock, each kept at most once per list. RefreshEngaged
    /// derives the combined status from their counts.
    /// </summary>
    private List<string> _lockedBy = new List<string>();
    private List<string> _engagedBy = new List<string>();

    public event Action<Engaged> OnEngagedChanged;
    public enum Engaged {
        None, Engaged, Locked
    }

    [SerializeField]
    private bool _hasShield = false;
    public bool HasShield => _hasShield;
    [SerializeField]
    private Pickup _currentWeapon;
    /// <summary>
    /// Every assignment, even of the same value, redraws the HUD through RefreshHud.
    /// </summary>
    public Pickup CurrentWeapon {
        get => _currentWeapon;
        set {
            _currentWeapon = value;
            RefreshHud();
        }
    }

    private Opponent _opponent;
    /// <summary>
    /// Looked up from OpponentManager on first use and then cached. Replay entries and energy
    /// updates identify the bike by its playerdID.
    /// </summary>
    public Opponent Opponent => _opponent ?? (_opponent = OpponentManager.Instance.GetOpponent(GetComponent<BikeEngine>()));

    private Engaged _engagedStatus;
    /// <summary>
    /// Unlike RefreshEngaged, this setter raises OnEngagedChanged on every assignment, so DoReset
    /// notifies listeners even when the status was already None.
    /// </summary>
    protected Engaged EngagedStatus {
        set {
            _engagedStatus = value;
            OnEngagedChanged?.Invoke(value);
        }
    }

    private Coroutine _deactivate;
    /// <summary>
    /// Deadline for the shield, measured on TimeManager's race clock rather than Time.time.
    /// </summary>
    private float _deactivationTime;

    private void Awake() {
        _bike = GetComponent<BikeEngine>();

        if (turboParticle) turboParticle.SetActive(false);
        if (shieldActive) shieldActive.SetActive(false);
    }


    private void Update() {
        // Input is read only for the player bike, only while the game is unpaused, and only while
        // the bike is in Running mode.
        if (_bike && _bike.currentType == BikeEngine.BikeType.Player && Time.timeScale > 0f && _bike.CurrentMode == SpeedMode.Running) {
            // Firing needs a held weapon and more than reloadTime seconds since the last shot. For
            // example, with reloadTime 0.5, a press 0.3 s after a shot is ignored.
            if (InputProxy.Instance.PressFire != null && InputProxy.Instance.PressFire() && CurrentWeapon != Pickup.None && Time.time - _useWeaponTime > reloadTime) {
                PickupManager.Instance.UseWeapon(_bike);
                _useWeaponTime = Time.time;
            }
            // The energy key spends the held weapon: RefillEnergy adds energy and then drops the
            // weapon.
            if (InputProxy.Instance.PressEnergy != null && InputProxy.Instance.PressEnergy() && CurrentWeapon != Pickup.None && !keepWeaponWhenEmpty) {
                RefillEnergy();
            }
            if (Globals.GameContext.ShowEnergyBar) CheckEnergyLow();
        }
        if (turboParticle) turboParticle.SetActive(_bike.Gears.TurboTransmission > 0f);
        if (shieldActive) shieldActive.SetActive(_hasShield);

        if (_bike) {
            // Below half energy the engine multiplier follows the lowEnergyEngineDamage curve. At
            // 0.5 or above it stays at 1.
            _bike.Gears.energyTransmissionMultiplier = _energy < 0.5f ? lowEnergyEngineDamage.Evaluate(_energy) : 1f;
        }

        if (hudAmmoCounter) {
            hudAmmoCounter.gameObject.SetActive(ammo > 0);
            if (ammo > 0) {
                hudAmmoCounter.text = ammo + " / " + totalAmmo;
            }
        }

    }

    /// <summary>
    /// Returns the bike to a neutral combat state: removes the out-of-energy smoke, drops the
    /// weapon unless it is kept, ends the shield and forgets all locks. Energy itself is not reset
    /// here.
    /// </summary>
    public void DoReset() {
        if (_smoke) {
            Destroy(_smoke.gameObject);
        }
        if (!keepWeaponWhenEmpty) {
            PickupManager.Instance.DropWeapon(_bike);
        }
        DeactivateShield();
        EngagedStatus = Engaged.None;
        _lockedBy.Clear();
        _engagedBy.Clear();
    }


    public void AddWeaponIcon(RawImage ri) {
        _hudWeaponGizmoIcon.Add(ri);
    }

    public void RemoveWeaponIcon(RawImage ri) {

        _hudWeaponGizmoIcon.Remove(ri);
    }

    /// <summary>
    /// Each registered gizmo icon is first made transparent. It is then hidden unless a category
    /// matching the current weapon gives it a colour with positive alpha.
    /// </summary>
    private void RefreshHud() {
        if (CurrentWeapon != Pickup.Laser) totalAmmo = 0;
        if (hudMissileTarget) hudMissileTarget.SetActive(CurrentWeapon == Pickup.Missile);
        if (hudLaserTarget) hudLaserTarget.SetActive((CurrentWeapon == Pickup.Laser || CurrentWeapon == Pickup.MachineGun) && Globals.GameContext.gameMode != GameMode.MineAttack);
        if (hudWeaponIcon) hudWeaponIcon.gameObject.SetActive(false);
        foreach (RawImage ri in _hudWeaponGizmoIcon) {
            ri.color = new Color(0f, 0f, 0f, 0f);
            if (_currentWeapon != 0) { // Not null
                var arrayData = PickupManager.Instance.PickupTypeData(pickupTypeData);
                foreach (PickupController.Category cat in arrayData.categories) {
                    if (cat.type == _currentWeapon) {
                        // Icons sit side by side in one texture. With iconOnTextureCount 4 and
                        // iconIndex 2, the rect starts at x 0.5 and is 0.25 wide.
                        ri.uvRect = new Rect(new Vector2(cat.iconIndex * 1f / arrayData.iconOnTextureCount, 0f), new Vector2(1f / arrayData.iconOnTextureCount, 1f));
                        ri.color = cat.Color;
                        break;
                    }
                }
            }
            ri.gameObject.SetActive(ri.color.a > 0f);
        }
    }

    public bool ActivateShield() {
        // Outside multiplayer and replay, the bike must hold a Shield pickup. In multiplayer or
        // during replay playback, the shield is raised whatever weapon is held.
        if (Globals.GameType != GameType.MultiPlayer && PickupManager.Instance.CurrentState != PickupManager.State.Replay && CurrentWeapon != Pickup.Shield) return false;

        // While recording, the activation is logged as a replay entry tied to this bike's player
        // id.
        if (PickupManager.Instance.CurrentState == PickupManager.State.Recording) {
            var recordPickup = new ShieldReplayPickupItem(transform, Pickup.Shield, Opponent.playerdID);
            PickupManager.Instance.entries.Add(recordPickup);
        }

        _hasShield = true;
        if (_bike.EngineSound) _bike.EngineSound.Shield = true;

        // A repeat activation cancels the pending deactivation and restarts the full shieldTime
        // from the current race time.
        if (_deactivate != null) StopCoroutine(_deactivate);
        _deactivationTime = TimeManager.Instance.CurrentRaceTime + PickupManager.Instance.shieldTime;
        _deactivate = StartCoroutine(WaitForDeactivation());

        // Consumes the pickup; the setter refreshes the HUD.
        CurrentWeapon = Pickup.None;

        return true;
    }

    // Replay and MP-friendly deactivation
    private IEnumerator WaitForDeactivation() {
        // Outside multiplayer with no race timer, the loop ends at once and the shield is removed
        // straight away.
        while ((TimeManager.Instance.TimerExists || Globals.GameType == GameType.MultiPlayer) && TimeManager.Instance.CurrentRaceTime < _deactivationTime) {
            yield return Globals.waitForEndOfFrame;
        }
        DeactivateShield();
        _deactivate = null;
    }

    private void DeactivateShield() {
        _hasShield = false;
        if (_bike != null && _bike.EngineSound) _bike.EngineSound.Shield = false;
        _shieldSequence?.Kill();
        _shieldSequence = null;
    }

    [SerializeField]
    private float _energy = 1f;
    public float Energy => _energy;

    public float hitDamage = 0.05f;
    public float energyLow = 0.25f;
    public float energyCritical = 0.1f;
    public float energyRefillAmount = 0.2f;
    public float energyLowMessageDelay = 6f;

    public void TestEnergyZero() {
        RemoveEnergy(3f);
    }

    /// <summary>
    /// Returns true when the requested new level is zero or below, and false with no change if
    /// energy is already empty. Multiplayer halves the damage, and at or below energyLow it is
    /// halved again. For example, at 0.2 energy a 0.05 hit requests 0.175 in single player and
    /// 0.1875 in multiplayer. The multiplayer value is floored at 0.01, so low-energy multiplayer
    /// hits never reach zero here.
    /// </summary>
    public bool RemoveEnergy(float v) {
        if (_energy <= 0f) return false;

        float d = v * (Globals.GameType == GameType.MultiPlayer ? 0.5f : 1f);
        if (_energy <= energyLow) {
            return SetNetworkEnergy(Globals.GameType == GameType.MultiPlayer ? Mathf.Max(0.01f, Energy - d / 2f) : Energy - d / 2f);
        } else {
            return SetNetworkEnergy(Energy - d);
        }
    }

    public void ResetEnergy() {
        SetNetworkEnergy(1f);
    }

    public void RefillEnergy() {
        // Adds energyRefillAmount, scaled by 1.5 in multiplayer, with no cap here. SetEnergy
        // clamps any value it receives to 0..1.
        SetNetworkEnergy(Energy + energyRefillAmount * (Globals.GameType == GameType.MultiPlayer ? 1.5f : 1f));
        if (_bike == Globals.MainBike) {
            _bike.SoundFx(refillEnergy);
            Haptics.Instance.PlayOneShot(Haptics.Event.UI_Accept, 1f, 0f);
        }
        PickupManager.Instance.DropWeapon(_bike);
    }

    /// <summary>
    /// Does not write _energy; the value goes out through PickupManager.EnergyNetwork. In
    /// multiplayer it is sent only by the local, non-spectating bike. The returned flag comes from
    /// the requested value, whether or not it was sent.
    /// </summary>
    private bool SetNetworkEnergy(float value) {
        bool zero = value <= 0;
        if (Globals.GameType != GameType.MultiPlayer || (Globals.MainBike == _bike && !Globals.photon.Spectator)) {
            PickupManager.Instance.EnergyNetwork(Opponent.playerdID, value, true);
        }
        return zero;
    }

    /// <summary>
    /// Applies an energy value. Only on the step from positive to zero or below does it start the
    /// destruction sequence.
    /// </summary>
    public void SetEnergy(float value) {
        if (_energy > 0f && value <= 0f) {
            GetComponent<Gears>().Decelerate(4.2f, 0f, null);

            _smoke = Instantiate(smokeEffect, transform);
            Sequence explodeSequence = DOTween.Sequence();
            if (Globals.MainBike.gameObject == gameObject) {
                OnOutOfEnergy?.Invoke();
                Haptics.Instance.OneShot(false, 100, 3f);
                Haptics.Instance.OneShot(true, 100, 3f);
                Haptics.Instance.PlayOneShot(Haptics.Event.GameEvent_Explode, 1f, 0f);
            }
            // Timeline: explosions at 0, 1 and 2 s, then the bike's DoReset at 4.5 s. In
            // MineAttack the race then ends; otherwise energy is refilled and the bike returns to
            // Running mode 0.1 s later.
            for (int i = 0; i < 3; i++) {
                explodeSequence.AppendCallback(() => PickupManager.Instance.TriggerExplosion(Pickup.HomingMissile, _bike.transform.position, _bike.transform, _bike));
                explodeSequence.AppendInterval(1f);
            }
            explodeSequence.AppendInterval(1.5f).AppendCallback(_bike.DoReset);


            if (Globals.GameMode == GameMode.MineAttack) {
                explodeSequence.AppendCallback(() => {
                    keepWeaponWhenEmpty = false;
                    OpponentManager.Instance.Player.EndOfRace(Opponent.EndOfRaceMode.AbortInRace);
                });
            } else {
                explodeSequence.AppendCallback(() => ResetEnergy())
                    .AppendInterval(0.1f)
                    .AppendCallback(() => _bike.CurrentMode = SpeedMode.Running); 

            }
        }
        // The stored value is clamped, so an overshooting refill caps at 1 and a negative request
        // stores 0.
        _energy = Mathf.Clamp01(value);
    }

    public AnimationCurve lowEnergyEngineDamage;

    public SimpleAudioEvent refillEnergy;

    private float _energyLowLastTime;
    /// <summary>
    /// Announcements are throttled: the timestamp advances every energyLowMessageDelay seconds even
    /// when energy is fine. Critical is checked before low, so at most one message plays.
    /// </summary>
    private void CheckEnergyLow() {
        if (Time.time - _energyLowLastTime > energyLowMessageDelay) {
            _energyLowLastTime = Time.time;
            if (_energy <= energyCritical) {
                _bike.Announce(AnnounceEvent.EnergyCritical, true);
            } else if (_energy <= energyLow) {
                _bike.Announce(AnnounceEvent.EnergyLow, true);
            }
        }
    }

    public event Action OnOutOfEnergy;

    /// <summary>
    /// Both counters start equal, and the reloadTime argument replaces the fire interval that
    /// Update checks.
    /// </summary>
    public void LoadWeapon(int ammoCount, float reloadTime) {
        this.reloadTime = reloadTime;
        ammo = ammoCount;
        totalAmmo = ammoCount;
    }

    public void CollisionHit() {
        RemoveEnergy(hitDamage);
    }

    /// <summary>
    /// Disengaging removes the locker from both lists. Engaging adds it to the engaged list. Locked
    /// moves it from engaged to locked and may start an AI counter-move.
    /// </summary>
    public void NotifyLock(string locker, HomingMissileLock.LockState state) {
        switch (state) {
            case HomingMissileLock.LockState.Disengaging:
                _lockedBy.Remove(locker);
                _engagedBy.Remove(locker);
                RefreshEngaged();
                break;
            case HomingMissileLock.LockState.Engaging:
                if (!_engagedBy.Contains(locker)) _engagedBy.Add(locker);
                RefreshEngaged();
                break;
            case HomingMissileLock.LockState.Locked: {
                    _engagedBy.Remove(locker);
                    if (!_lockedBy.Contains(locker)) _lockedBy.Add(locker);
                    RefreshEngaged();
                    // AI bikes holding a Shield or Mine wait LockedReactionDelay, then try both
                    // the shield and the mine. Each is logged only when its call reports success.
                    if (_bike.currentType == BikeEngine.BikeType.AI) {
                        if (CurrentWeapon == Pickup.Shield || CurrentWeapon == Pickup.Mine) {
                            var seq = DOTween.Sequence();
                            // AI REACTION I: have a chance to react
                            seq.AppendInterval(PickupManager.Instance.LockedReactionDelay);
                            // AI REACTION II: Trigger shield when you were in a certain amount of locks
                            seq.AppendCallback(() => {
                                if (ActivateShield()) {
                                    Debug.Log($"{transform.name} used shield to fight lock");
                                }
                                if (PickupManager.Instance.TriggerMine(_bike)) {
                                    Debug.Log($"{transform.name} dropped mines to fight lock");
                                }
                            });
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    private void RefreshEngaged() {
        // Locked outranks Engaged, which outranks None. The event fires only when the derived
        // status changes.
        Engaged eng = _lockedBy.Count > 0 ? Engaged.Locked : _engagedBy.Count > 0 ? Engaged.Engaged : Engaged.None;
        if (_engagedStatus != eng) {
            _engagedStatus = eng;
            OnEngagedChanged?.Invoke(_engagedStatus);
        }
    }
}
