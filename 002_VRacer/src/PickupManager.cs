/*
 * Manages race pickups. It maps each pickup type to a collect handler and a use handler, spawns
 * weapon objects from pools, mirrors spawns to other clients through Photon RPCs, and records and
 * replays pickup events by race frame. Collecting runs CollectPickup, then the GetWeapon entry for
 * the type; AI bikes may fire at once or after a DOTween or coroutine delay. Using runs UseWeapon,
 * then the TriggerWeapon entry, which calls a NetworkSpawn method. That method takes a pooled
 * object, stamps it with owner, frame and network id, and when network owned in multiplayer
 * re-sends itself to the other clients. Start must run before any spawn because it builds the
 * pools and handler tables, and Cleanup resets the weapon root, homing locks and replay objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meltetor;
using Photon.Pun;
using UnityEngine;
using DG.Tweening;
using Meltetor.VR;
using Photon.Realtime;
using DG.Tweening.Core;
using VRacer;
using Random = UnityEngine.Random;

public class PickupManager : JMonoSingleton<PickupManager>
{
    /// <summary>
    /// Use handler signature. It returns false without acting when the bike's CurrentWeapon does
    /// not match the handler's type, and true once the weapon has fired.
    /// </summary>
    private delegate bool TriggerWeaponDelegate(BikeEngine bike);

    /// <summary>
    /// Types in this list leave the bike's CurrentWeapon unchanged when collected; all other types
    /// overwrite it before their collect handler runs.
    /// </summary>
    public List<Pickup> nonExclusivePickups;
    public PickupRow pickupRow;

    
    // States
    public enum State {
        None,
        Recording,
        Stop,
        Replay
    }

    /// <summary>
    /// Collect handlers keyed by pickup type and filled in Start. A type with no entry is logged as
    /// an error by CollectPickup. Start registers twelve types here; NeonCoin is not among them.
    /// </summary>
    [NonSerialized] private Dictionary<Pickup, Action<BikeEngine>> GetWeapon = new Dictionary<Pickup, Action<BikeEngine>>();
    /// <summary>
    /// Use handlers keyed by type. AutoTurbo, Gate and Wall have collect handlers but no entry
    /// here, so UseWeapon logs an error for them and UseWeaponCinematic throws a
    /// KeyNotFoundException.
    /// </summary>
    [NonSerialized] private Dictionary<Pickup, TriggerWeaponDelegate> TriggerWeapon = new Dictionary<Pickup, TriggerWeaponDelegate>();

    public float shieldTime = 5f;
    public float turboParticleTime = 1.2f;
    /// <summary>
    /// Range in seconds, x to y, for the delay before an AI bike that is not ranked ahead raises
    /// its shield.
    /// </summary>
    public Vector2 shieldAiDelay = new Vector2(1, 3);
    public Vector2 lockedReactionDelay = new Vector2(0.5f, 2);
    /// <summary>
    /// Cache of one runtime clone per source PickupTypeData asset, so repeated lookups share one
    /// set of cloned materials.
    /// </summary>
    private Dictionary<PickupTypeData, PickupTypeData> _instances = new Dictionary<PickupTypeData, PickupTypeData>();

    /// <summary>
    /// Returns the cached clone for p, building it on first request. Each category material is
    /// cloned, so emission changes stay off the shared asset. Category.Color stores the emission
    /// color read before any change. On the Low rendering profile the emission saturation is forced
    /// to 0.91 while hue and value are kept. Later calls return the same clone even if the profile
    /// has changed since.
    /// </summary>
    public PickupTypeData PickupTypeData(PickupTypeData p)
    {
        if (!_instances.TryGetValue(p, out var instance))
        {
            instance = Instantiate(p);
            var g = JServices.Get<Meltetor.IPerformanceManager>();
            foreach (var category in instance.categories)
            {
                category.material = Instantiate(category.material);
                category.Color = category.material.GetColor("_EmissionColor");
                if (g.CurrentLevel == Meltetor.PerformanceManager.RenderingProfile.Low)
                {
                    Color.RGBToHSV(category.Color, out float h, out float s, out float v);
                    s = 0.91f;
                    category.material.SetColor("_EmissionColor", Color.HSVToRGB(h, s, v));
                }
                    
            }

            _instances[p] = instance;
        }

        return instance;
    }
        
        
    /// <summary>
    /// Number of segments ahead of the crossed segment whose registered pickups RefreshPickups
    /// switches.
    /// </summary>
    public int offsetForPickupRefresh = 10;
    public int offsetForPickupRefreshForAIinFront = 20;
    public int offsetForPickupRefreshForAIbehind = 2;
    /// <summary>
    /// Pickup controllers bucketed by the track segment nearest to them when they were registered.
    /// RegisterPickup fills it, RefreshPickups reads it and CleanRegisteredPickups empties it.
    /// </summary>
    private Dictionary<int, List<PickupController>> _pickups = new Dictionary<int, List<PickupController>>();

    private Dictionary<Pickup, Pool> _explosions = new Dictionary<Pickup, Pool>();

    public event System.Action OnPlayerCollectPickup;
    /// <summary>
    /// These are plain delegate fields, not events, so any caller can replace or invoke them.
    /// GetGate and GetWall raise them.
    /// </summary>
    public System.Action OnCrossGate,
                         OnCrossWall;
    public event System.Action<Pickup> OnPlayerUsePickup;
    /// <summary>
    /// Raised by TriggerExplosion with the signed horizontal angle in degrees and the distance from
    /// the main bike rounded to 0.1.
    /// </summary>
    public event System.Action<float, float> OnExplosion;

    public ExplosionData explosionData;
    public Mine mine;
    public NeonCoin neonCoin;
    public HomingMissile homingMissile;
    public Missile missile;
    public Laser laser;
    public MachineGun machineGun;
    public EMP emp;
    public KillerDrone killerDrone;
    public HomingMissileLock homingMissileTarget;

    /// <summary>
    /// Parent for homing lock objects and for explosions spawned without a parent. Cleanup destroys
    /// it with all its children and creates a new one.
    /// </summary>
    private Transform _root;
    
    /// <summary>
    /// Built in Start with fixed sizes. The mine and coin pools are also hidden in bulk by Cleanup.
    /// </summary>
    private Pool _minePool;
    private Pool _neonCoinsPool;
    private Pool _missilePool;
    private Pool _homingMissilePool;
    private Pool _empPool;
    private Pool _killerDronePool;
    private Pool _machineGunPool;
    private Pool _laserPool;

    /// <summary>
    /// Fetched in Awake from the same GameObject. Every RPC in this class is sent through it.
    /// </summary>
    private PhotonView _photonView;

    /// <summary>
    /// Each read of these delay properties draws a new random value between the x and y of the
    /// weapon's range, so two reads differ.
    /// </summary>
    private float MissileAIDelay => Random.Range(missile.aiDropTimeMinMax.x, missile.aiDropTimeMinMax.y);
    private float HomingMissileAIDelay => Random.Range(homingMissile.aiDropTimeMinMax.x, homingMissile.aiDropTimeMinMax.y);
    private float MineAIDelay => Random.Range(mine.aiDropTimeMinMax.x, mine.aiDropTimeMinMax.y);
    private float EMPAIDelay => Random.Range(emp.aiDropTimeMinMax.x, emp.aiDropTimeMinMax.y);
    private float ShieldAIDelay => Random.Range(shieldAiDelay.x, shieldAiDelay.y);
        
    public float LockedReactionDelay => Random.Range(lockedReactionDelay.x, lockedReactionDelay.y);

    /// <summary>
    /// Tuning lines of the form "TypeName fieldName value", split on single spaces. A weapons.txt
    /// file, when present, replaces the serialized list in Start.
    /// </summary>
    public List<string> liveSettings;

    [SerializeField] private State _currentState;

    /// <summary>
    /// The setter acts only when the state changes. None and Recording clear the recorded entries
    /// and director keyframes, Replay runs ResetReplay (which is Cleanup), and Stop keeps
    /// everything. Setting the same state twice therefore does nothing the second time.
    /// </summary>
    public State CurrentState
    {
        get => _currentState;
        set
        {
            if (_currentState != value)
            {
                _currentState = value;
                switch (_currentState)
                {
                    case State.None:
                    case State.Recording:
                        ClearReplayEvents();
                        break;
                    case State.Replay:
                        ResetReplay();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Current race frame from TimeManager, or 0 when none exists. Spawns, keyframes and replay
    /// matching all use this value as their timestamp.
    /// </summary>
    public int frame
    {
        get
        {
            if (!JMonoSingleton<TimeManager>.Exists)
            {
                return 0;
            }
            else
            {
                return JMonoSingleton<TimeManager>.Instance.CurrentRaceFrameInt;
            }
        }
    }

    /// <summary>
    /// Treats each frame as 1/90 s, so frame 450 is shown as 5 seconds.
    /// </summary>
    public string ReplayTime => Timer.Display(frame * 1f / 90);

    public Pool MinePool => _minePool;
    public Pool NeonCoinsPool => _neonCoinsPool;

    public event System.Action OnDirectorKeyFrameChanged;
    public event System.Action<int, int> OnDirectorKeyframe;

    /// <summary>
    /// Recorded replay events: pickup spawns plus director keyframes, the latter with type None.
    /// viewEvents holds only the keyframes, kept sorted by frame for the director UI.
    /// </summary>
    public List<ReplayPickupItem> entries = new List<ReplayPickupItem>();
    public List<DirectorKeyframe> viewEvents = new List<DirectorKeyframe>();

    /// <summary>
    /// Pickup rows instantiated during replay. They are not pooled, so Cleanup destroys them.
    /// </summary>
    private List<GameObject> _replayGarbage = new List<GameObject>();

    /// <summary>
    /// Assigns the loaded list itself, so keyframes added later go into data.entries. viewEvents is
    /// only cleared here.
    /// </summary>
    public void LoadReplay(RaceReplayManager.ReplayData data)
    {
        viewEvents.Clear();
        entries = data.entries;
    }

    /// <summary>
    /// Frame seen on the previous Replay call. Replay compares against it so a frame's entries fire
    /// once and a paused frame does not re-fire.
    /// </summary>
    private int _lastFrame = 0;

    public void ResetReplay()
    {
        Cleanup();
    }

    /// <summary>
    /// Fires the entries whose frame equals the current frame, but only when the frame moved
    /// forward or dropped to 0 from a nonzero value. Matching is exact, so a jump skips frames in
    /// between: with _lastFrame 100 and frame 103, only entries stamped 103 fire. Moving backwards
    /// to any frame except 0 fires nothing. All entries are scanned linearly on each qualifying
    /// call.
    /// </summary>
    public void Replay()
    {
        if (frame > _lastFrame || (_lastFrame != 0 && frame == 0))
        {
            for (int i = 0; i < entries.Count; i++)
            {
                var e = entries[i];
                if (e.frame == frame)
                {
                    // Stays null for director keyframes and shields, which need no placement.
                    Transform t = null;
                    switch (e.type)
                    {
                        case Pickup.None:
                            // Type None marks a director keyframe, which is handed to listeners as
                            // view and target indexes.
                            var d = e as DirectorKeyframe;
                            OnDirectorKeyframe?.Invoke(d.vIndex, d.tIndex);
                            break;
                        // Pickup rows are instantiated rather than pooled and are tracked in
                        // _replayGarbage so Cleanup can remove them.
                        case Pickup.Spawner:
                            var r = Instantiate(pickupRow);
                            r._record = e;
                            t = r.transform;
                            _replayGarbage.Add(r.gameObject);
                            break;
                        case Pickup.Mine:
                            var mine = _minePool.Get().GetComponent<Mine>();
                            mine._record = e;
                            t = mine.transform;
                            break;
                        case Pickup.NeonCoin:
                            var coin = _neonCoinsPool.Get().GetComponent<NeonCoin>();
                            coin._record = e;
                            t = coin.transform;
                            break;
                        case Pickup.Laser:
                            var l = _laserPool.Get().GetComponent<Laser>();
                            l._record = e;
                            t = l.transform;
                            break;
                        case Pickup.MachineGun:
                            var m = _machineGunPool.Get().GetComponent<MachineGun>();
                            m._record = e;
                            t = m.transform;
                            break;
                        case Pickup.Missile:
                            var missile = _missilePool.Get().GetComponent<Missile>();
                            missile._record = e;
                            t = missile.transform;
                            break;
                        case Pickup.HomingMissile:
                            var homingMissile = _homingMissilePool.Get().GetComponent<HomingMissile>();
                            homingMissile._record = e;
                            t = homingMissile.transform;
                            break;
                        case Pickup.EMP:
                            var emp = _empPool.Get().GetComponent<EMP>();
                            emp._record = e;
                            t = emp.transform;
                            break;
                        case Pickup.KillerDrone:
                            var kd = _killerDronePool.Get().GetComponent<KillerDrone>();
                            kd._record = e;
                            t = kd.transform;
                            break;
                        // A shield entry carries the opponent id. If no opponent matches it, the
                        // entry is skipped.
                        case Pickup.Shield:
                            var se = e as ShieldReplayPickupItem;
                            var o = OpponentManager.Instance.GetReplayOrRaceOpponentById(se.opponentId);
                            if (o != null)
                            {
                                o.bike.GetComponent<BikePickupController>().ActivateShield();
                            }

                            break;
                    }

                    // Pose is copied from the record before activation, so the object's enable
                    // logic sees its final position.
                    if (t != null)
                    {
                        t.position = e.Position;
                        t.rotation = e.Rotation;
                        t.gameObject.SetActive(true);
                    }
                }
            }
        }

        // Updated on every call, including calls that fired nothing.
        _lastFrame = frame;
    }

    /// <summary>
    /// Stamps a keyframe with the current frame and adds it to both lists. Only viewEvents is
    /// re-sorted, because UI indexes refer to it, while Replay matches entries by exact frame
    /// regardless of order.
    /// </summary>
    public void AddDirectorKeyframe(int viewIndex, int targetIndex)
    {
        var keyframe = new DirectorKeyframe(viewIndex, targetIndex, frame);
        entries.Add(keyframe);
        viewEvents.Add(keyframe);
        viewEvents.Sort((x, y) => x.frame.CompareTo(y.frame));
        OnDirectorKeyFrameChanged?.Invoke();
    }

    /// <summary>
    /// The index refers to the sorted viewEvents list, and out-of-range indexes are ignored. The
    /// same object is then removed from entries so replay stops firing it.
    /// </summary>
    public void RemoveDirectorKeyFrame(int index)
    {
        if (index >= 0 && index < viewEvents.Count)
        {
            var keyframe = viewEvents[index];
            viewEvents.RemoveAt(index);
            entries.Remove(keyframe);
            OnDirectorKeyFrameChanged?.Invoke();
        }
    }

    /// <summary>
    /// Index of the keyframe closest in frames to the current frame, or -1 when there are none.
    /// Ties keep the earlier index: keyframes at 100 and 200 with frame 150 both differ by 50, so
    /// index 0 is returned. Keyframes a million or more frames away are never chosen.
    /// </summary>
    public int SelectedDirectoKeyFrameIndex()
    {
        int minIndex = -1;
        var minDif = 1e6f;
        for (int i = 0; i < viewEvents.Count; i++)
        {
            float dif = Mathf.Abs(viewEvents[i].frame - frame);
            if (dif < minDif)
            {
                minDif = dif;
                minIndex = i;
            }
        }

        return minIndex;
    }

    /// <summary>
    /// Empties both recorded lists and notifies listeners so director UI can refresh.
    /// </summary>
    private void ClearReplayEvents()
    {
        entries.Clear();
        viewEvents.Clear();
        OnDirectorKeyFrameChanged?.Invoke();
    }

    protected override void Awake()
    {
        base.Awake();
        _photonView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Finds each liveSettings line whose first token equals the component's full type name and
    /// passes the second and third tokens as field name and value text to JSettings.SetField; a
    /// false result is logged. A matching line with fewer than three tokens throws. Any exception
    /// ends the loop for this component and is logged, so later lines for it are not applied.
    /// Values are cut at the first space.
    /// </summary>
    private void ApplySettings(Component c)
    {
        try
        {
            var lines = liveSettings;
            foreach (var line in lines)
            {
                var s = line.Split(' ');
                if (s[0] == c.GetType().ToString())
                {
                    if (!JSettings.SetField(c, s[1], s[2]))
                    {
                        Debug.LogError($"Failed to apply setting {line}");
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Weapon settings exception: {e.Message}");
        }
    }

    /// <summary>
    /// Explosion pools keyed by prefab and standard explosions keyed by int, both filled by
    /// explosionData.CreatePools.
    /// </summary>
    private Dictionary<GameObject, Pool> _explosionPools;
    private Dictionary<int, GameObject> _standardExplosions;
    /// <summary>
    /// Rotating index into the current machine gun target list; it persists across shots so
    /// consecutive bursts spread over targets.
    /// </summary>
    private int _aimIndex;
    /// <summary>
    /// Scratch list reused by TriggerMachineGun and cleared after each shot.
    /// </summary>
    private List<GameObject> _machineGunTargets = new List<GameObject>();

    [ContextMenu("Refresh Explosion List")]
    private void InitPools()
    {
        if (_standardExplosions != null)
        {
            explosionData.ClearPools(_explosionPools);
        }
        _standardExplosions = new Dictionary<int, GameObject>();
        _explosionPools = new Dictionary<GameObject, Pool>();
        explosionData.CreatePools(_standardExplosions, _explosionPools);
    }

    /// <summary>
    /// Order matters here. Explosion pools come first, then tuning lines are applied to the weapon
    /// prefabs before the pools are built from those prefabs, and Cleanup runs only after the mine
    /// and coin pools exist because it hides them. Handlers are registered last.
    /// </summary>
    private void Start()
    {
        // A post-process mode change sets the static particle size cap to 0.5 for High and 0.05
        // for any other mode.
        JServices.Get<IVRRendering>().OnPostProcessModeChanged += x => PooledItem.maxParticleSize = x == PostProcessMode.High ? 0.5f : 0.05f;
        
        InitPools();
            
        
        // weapons.txt sits one folder above Application.dataPath. When it exists its lines replace
        // the serialized liveSettings; otherwise the inspector list is used.
        var path = Application.dataPath + "/../weapons.txt";
        if (File.Exists(path))
        {
            var lines = File.ReadAllLines(path);
            liveSettings.Clear();
            foreach (var l in lines)
            {
                liveSettings.Add(l);
            }
        }
            
        ApplySettings(mine);
        ApplySettings(missile);
        ApplySettings(laser);
        ApplySettings(homingMissile);
        ApplySettings(emp);
        ApplySettings(killerDrone);

        _minePool = new Pool(15, mine.gameObject, true);
        _neonCoinsPool = new Pool(15, neonCoin.gameObject, true);
        _missilePool = new Pool(15, missile.gameObject, true);
        _laserPool = new Pool(15, laser.gameObject, true);
        _machineGunPool = new Pool(25, machineGun.gameObject, true);
        _homingMissilePool = new Pool(15, homingMissile.gameObject, true);
        _empPool = new Pool(5, emp.gameObject, true);
        _killerDronePool = new Pool(5, killerDrone.gameObject, true);
        // Also creates the first _root, which GetHomingMissile and TriggerExplosion parent objects
        // under.
        Cleanup();

        GetWeapon[Pickup.Mine] = GetMine;
        TriggerWeapon[Pickup.Mine] = TriggerMine;
        GetWeapon[Pickup.Missile] = GetMissile;
        TriggerWeapon[Pickup.Missile] = TriggerMissile;
        GetWeapon[Pickup.Laser] = GetLaser;
        TriggerWeapon[Pickup.Laser] = TriggerLaser;
        GetWeapon[Pickup.MachineGun] = GetMachineGun;
        TriggerWeapon[Pickup.MachineGun] = TriggerMachineGun;
        GetWeapon[Pickup.HomingMissile] = GetHomingMissile;
        TriggerWeapon[Pickup.HomingMissile] = TriggerHomingMissile;
        GetWeapon[Pickup.Turbo] = GetTurbo;
        TriggerWeapon[Pickup.Turbo] = TriggerTurbo;
        GetWeapon[Pickup.AutoTurbo] = GetAutoTurbo;
        GetWeapon[Pickup.EMP] = GetEMP;
        TriggerWeapon[Pickup.EMP] = TriggerEMP;
        GetWeapon[Pickup.KillerDrone] = GetKillerDrone;
        TriggerWeapon[Pickup.KillerDrone] = TriggerKillerDrone;
        GetWeapon[Pickup.Shield] = GetShield;
        TriggerWeapon[Pickup.Shield] = TriggerShield;
        GetWeapon[Pickup.Gate] = GetGate;
        GetWeapon[Pickup.Wall] = GetWall;

        // Photon may be absent. When it is present, each new connection makes the master resend
        // its bots.
        if (Globals.photon)
        {
            Globals.photon.OnNewPlayerConnected += x => DispatchBotsToIncomingPlayer();
        }
    }

    public void CleanRegisteredPickups()
    {
        _pickups.Clear();
    }
    
        
    /// <summary>
    /// Buckets the pickup by the segment nearest its position when it registers. Moving it later
    /// does not move it to another bucket.
    /// </summary>
    public void RegisterPickup(PickupController p)
    {
        var s = Globals.Track.NearestTrackSegment(p.transform.position);
        if (!_pickups.ContainsKey(s))
        {
            _pickups[s] = new List<PickupController>();
        }
        
        _pickups[s].Add(p);
    }

    /// <summary>
    /// Single player only. Calls where the segment did not increase, or increased by more than 100,
    /// do nothing. For each crossed segment i it switches the pickups in bucket (i +
    /// offsetForPickupRefresh) mod the track count: with 500 segments, offset 10 and a move from
    /// 488 to 491, buckets 498, 499 and 0 are checked. The AI's spawned pickup types are cleared
    /// before each non-empty bucket is switched.
    /// </summary>
    public void RefreshPickups(int lastSegment, int newSegment)
    {
        if (Globals.GameType == GameType.MultiPlayer ||
            newSegment <= lastSegment ||
            newSegment > 100 + lastSegment)
        {
            return;
        }
        
        for (int i = lastSegment; i < newSegment; i++)
        {
            int index = ( i + offsetForPickupRefresh ) % Globals.Track.TrackInfo.Count;
            if (_pickups.ContainsKey(index))
            {
                OpponentManager.Instance.aiSettings.ClearSpawnedPickupTypes();
                var list = _pickups[index];
                for (int j = 0; j < list.Count; j++)
                {
                    list[j].SwitchType(true);
                }
            }
        }
    }

    /// <summary>
    /// Sends the switch only to other clients; the local pickup is not changed here.
    /// </summary>
    public void TriggerPickupSwitch(int childIndex, int typeIndex)
    {
        _photonView.RPC("NetworkPickupSwitch", RpcTarget.Others, childIndex, typeIndex);
    }

    [PunRPC]
    public void NetworkPickupSwitch(int childIndex, int typeIndex)
    {
        if (Globals.Track)
        {
            var p = Globals.Track.GetPickup(childIndex);
            if (p != null)
            {
                p.SetType(typeIndex);
            }
        }

    }

    /// <summary>
    /// Ignored during replay. The announcement plays for every bike, but a Multi bike in
    /// multiplayer stops right after it. An AI bike at or below 0.75 energy may be refilled, with
    /// the difficulty's probability. Exclusive types set CurrentWeapon before the collect handler
    /// runs, because handlers that fire at once, such as TriggerMine, refuse unless CurrentWeapon
    /// matches. Haptics and OnPlayerCollectPickup apply only to the main bike, and AutoTurbo gets
    /// no haptic.
    /// </summary>
    public void CollectPickup(BikeEngine bike, Pickup type, PickupController controller)
    {
        if (CurrentState == State.Replay)
        {
            return;
        }

        if (controller != null)
        {
            bike.Announce(controller.GetAnnounce(), true);
        }

        if (Globals.GameType == GameType.MultiPlayer && bike.currentType == BikeEngine.BikeType.Multi)
        {
            return;
        }

        if (bike.currentType == BikeEngine.BikeType.AI && bike.PickupController.Energy <= 0.75f &&
            Random.value < OpponentManager.Instance.aiSettings.GetDifficulty().aiRefillEnergyProbability)
        {
            bike.PickupController.RefillEnergy();
        }

        if (!nonExclusivePickups.Contains(type))
        {
            bike.PickupController.CurrentWeapon = type;
        }

        if (GetWeapon.ContainsKey(type))
        {
            GetWeapon[type](bike);
            if (bike == Globals.MainBike && type != Pickup.AutoTurbo)
            {
                Haptics.Instance.PlayOneShot(Haptics.Event.PickupCollected);
            }
        }
        else
        {
            Debug.LogError($"no getweapon for type={type}");
        }

        if (bike == Globals.MainBike)
        {
            OnPlayerCollectPickup?.Invoke();
        }
    }

    /// <summary>
    /// Clears weapon and ammo and destroys the bike's homing lock object if it has one.
    /// Dictionary.Remove on a missing key just returns false.
    /// </summary>
    public void DropWeapon(BikeEngine bike)
    {
        bike.PickupController.CurrentWeapon = Pickup.None;
        bike.PickupController.ammo = 0;
        bike.PickupController.totalAmmo = 0;
        if (targetLocks.ContainsKey(bike))
        {
            Destroy(targetLocks[bike].gameObject);
        }

        targetLocks.Remove(bike);
    }

    /// <summary>
    /// OnPlayerUsePickup fires for the main bike before the handler runs, even if the handler then
    /// refuses. The haptic call runs whenever a handler exists, whatever it returns.
    /// </summary>
    public void UseWeapon(BikeEngine bike)
    {
        if (bike == Globals.MainBike)
        {
            OnPlayerUsePickup?.Invoke(bike.PickupController.CurrentWeapon);
                
        }

        if (TriggerWeapon.ContainsKey(bike.PickupController.CurrentWeapon))
        {
            TriggerWeapon[bike.PickupController.CurrentWeapon](bike);
            Haptics.Instance.OneShot(false, 70);
        }
        else
        {
            Debug.LogError($"No trigger weapon for type={bike.PickupController.CurrentWeapon}");
        }
    }

    /// <summary>
    /// No event or haptics. A CurrentWeapon without a handler, such as None, makes the dictionary
    /// indexer throw.
    /// </summary>
    public void UseWeaponCinematic(BikeEngine bike)
    {
        TriggerWeapon[bike.PickupController.CurrentWeapon](bike);
    }

    #region MINE

    /// <summary>
    /// Only AI bikes act on collection; players wait for UseWeapon. With a positive rank relative
    /// to the player the mines drop at once, otherwise after a random MineAIDelay. The delayed
    /// TriggerMine re-checks CurrentWeapon, so a weapon changed in the meantime cancels the drop.
    /// </summary>
    public void GetMine(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            if (OpponentManager.Instance.GetOpponentRankRelativeToPlayer(bike.Controller) > 0)
            {
                TriggerMine(bike);
            }
            else
            {
                var seq = DOTween.Sequence();
                seq.AppendInterval(PickupManager.Instance.MineAIDelay);
                seq.AppendCallback(() => TriggerMine(bike));
            }
        }
    }

    /// <summary>
    /// Mines drop as three in sequence, which matches the achievement count of 3. The coroutine
    /// runs up to its first yield inside StartCoroutine, so the first mine spawns before
    /// CurrentWeapon is cleared. The rest follow mine.deltaTime apart.
    /// </summary>
    public bool TriggerMine(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.Mine)
        {
            return false;
        }

        if (bike == Globals.MainBike)
        {
            Globals.Profile.lastSessionAchievements.mines += 3;
            Haptics.Instance.PlayOneShot(Haptics.Event.MineReleased);
        }

        StartCoroutine(Drop(bike));
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    /// <summary>
    /// Each mine is placed mine.behindBike units behind the bike along its forward axis. The null
    /// check stops the sequence if the bike was destroyed between drops.
    /// </summary>
    private IEnumerator Drop(BikeEngine bike)
    {
        for (int i = 0; i < 3; i++)
        {
            if (bike == null)
            {
                yield break;
            }

            bike.SoundFx(mine.drop);
            MineNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position - mine.behindBike * bike.transform.forward, bike.transform.rotation);
            yield return new WaitForSeconds(mine.deltaTime);
        }
    }

    [PunRPC]
    public void MineNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _minePool.Get().GetComponent<Mine>();
        m.playerID = playerID;
        m.networkTime = time;
        m.networkId = id;
        m.transform.position = position;
        m.transform.rotation = rotation;
        // Race frame of the spawn, stored on the mine.
        m.spawnFrame = frame;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("MineNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation);
        }
            
        // Activated last so the mine is enabled only after all of its fields are set.
        m.gameObject.SetActive(true);
    }

    #endregion

    #region TURBO

    /// <summary>
    /// Fires a turbo for any bike as soon as it is collected; there is no use handler for this
    /// type.
    /// </summary>
    public void GetAutoTurbo(BikeEngine bike)
    {
        bike.Gears.Turbo(false);
    }

    /// <summary>
    /// AI bikes use the turbo at once and drop it. Players keep it until TriggerTurbo, which passes
    /// true to Turbo instead of false.
    /// </summary>
    public void GetTurbo(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            bike.Gears.Turbo(false);
            bike.PickupController.CurrentWeapon = Pickup.None;
        }
    }

    public bool TriggerTurbo(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.Turbo)
        {
            return false;
        }

        bike.Gears.Turbo(true);
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    #endregion

    #region EMP

    /// <summary>
    /// AI bikes fire after a random EMPAIDelay. The delayed TriggerEMP re-checks CurrentWeapon, so
    /// a changed weapon cancels it.
    /// </summary>
    public void GetEMP(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            var seq = DOTween.Sequence();
            seq.AppendInterval(PickupManager.Instance.EMPAIDelay);
            seq.AppendCallback(() => TriggerEMP(bike));
        }
    }

    /// <summary>
    /// Launches from the bike's pose and passes the bike's current speed to the EMP.
    /// </summary>
    public bool TriggerEMP(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.EMP)
        {
            return false;
        }

        bike.SoundFx(emp.launch);
        EMPNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position, bike.transform.rotation, bike.Gears.CurrentSpeed);
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    [PunRPC]
    public void EMPNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation, float speed)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _empPool.Get().GetComponent<EMP>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("emp was active");
        }
        

        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.spawnFrame = frame;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("EMPNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed);
        }
        m.gameObject.SetActive(true);
    }

    #endregion

    #region KILLERDRONE

    /// <summary>
    /// AI bikes launch the drone as soon as they collect it.
    /// </summary>
    public void GetKillerDrone(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            TriggerKillerDrone(bike);
        }
    }

    /// <summary>
    /// Target is the playerdID of the opponent returned by GetOpponentInFront(2), or -1 when that
    /// opponent has no bike or is the main bike.
    /// </summary>
    public bool TriggerKillerDrone(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.KillerDrone)
        {
            return false;
        }
        
        var opp = OpponentManager.Instance.GetOpponentInFront(2);
        var target = (opp.bike != null && opp.bike != Globals.MainBike) ? OpponentManager.Instance.GetOpponent(opp.bike).playerdID : -1;
        KillerDroneNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position, bike.transform.rotation, bike.Gears.CurrentSpeed, target);
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    [PunRPC]
    public void KillerDroneNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation, float speed, int target)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _killerDronePool.Get().GetComponent<KillerDrone>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("Homing missile was active");
        }
            
        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.target = target;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.spawnFrame = frame;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("KillerDroneNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed, target);
        }
        m.gameObject.SetActive(true);
    }

    #endregion

    #region LASER

    /// <summary>
    /// Loads ammo and reload time for every bike. For an AI bike the coroutine clears the weapon at
    /// the end of the frame without firing.
    /// </summary>
    public void GetLaser(BikeEngine bike)
    {
        bike.PickupController.LoadWeapon(laser.ammoCount, laser.reloadTime);
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            StartCoroutine(AILaser(bike));
        }
    }

    /// <summary>
    /// Needs matching weapon and ammo above zero. The shot starts 0.5 below and 0.5 ahead of the
    /// main camera and uses the camera's rotation. Each shot costs one ammo: with an ammo count of
    /// 3, the third shot leaves 0 and clears the weapon unless keepWeaponWhenEmpty is set.
    /// </summary>
    public bool TriggerLaser(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.Laser || bike.PickupController.ammo <= 0)
        {
            return false;
        }
            
        bike.SoundFx(laser.launch);
        LaserNetworkSpawn(-1, -1, bike.Controller.playerdID, Globals.Camera.transform.TransformPoint(new Vector3(0, -0.5f, 0.5f)), Globals.Camera.transform.rotation, bike.Gears.CurrentSpeed, 1);
        bike.PickupController.ammo--;
        if (bike.PickupController.ammo <= 0 && !bike.PickupController.keepWeaponWhenEmpty)
        {
            bike.PickupController.CurrentWeapon = Pickup.None;
        }
        return true;
    }

    IEnumerator AILaser(BikeEngine bike)
    {
        yield return Globals.waitForEndOfFrame;
        bike.PickupController.CurrentWeapon = Pickup.None;
    }

    [PunRPC]
    public void LaserNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation,
        float speed, int index)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _laserPool.Get().GetComponent<Laser>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("Laser was active");
        }

        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.index = index;
        m.spawnFrame = frame;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("LaserNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed, index);
        }
        m.gameObject.SetActive(true);
    }

    #endregion

    #region MACHINEGUN

    /// <summary>
    /// Same loading pattern as GetLaser. AI bikes lose the weapon at the end of the frame without
    /// firing.
    /// </summary>
    public void GetMachineGun(BikeEngine bike)
    {
        bike.PickupController.LoadWeapon(machineGun.ammoCount, machineGun.reloadTime);
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            StartCoroutine(AIMachineGun(bike));
        }
    }

    /// <summary>
    /// The reference transform is the bike or the camera, chosen by the lockToBike setting. Targets
    /// are active neon coins ahead of it (local z &gt; 0) and within sideRange sideways. With 3
    /// targets and _aimIndex 4, coin 1 is aimed at and the index becomes 5, then coin 2 with the
    /// index wrapping to 0. The aim keeps only the component perpendicular to the bike's up, so
    /// shots stay level with the bike. With no target the bike's rotation is used.
    /// </summary>
    public bool TriggerMachineGun(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.MachineGun || bike.PickupController.ammo <= 0)
        {
            return false;
        }

        bike.SoundFx(machineGun.launch);
        var trans = MineAttackRaceState.Instance.settings.lockToBike ? bike.transform : Globals.Camera.transform;
        foreach (var c in NeonCoinsPool.Items)
        {
            if (c.activeSelf)
            {
                var local = trans.InverseTransformPoint(c.transform.position);
                if (local.z > 0 && Mathf.Abs(local.x) < MineAttackRaceState.Instance.settings.sideRange)
                {
                    _machineGunTargets.Add(c);
                }
            }
        }
        
        // Muzzle point 0.2 up and 0.5 ahead in the reference transform's space.
        var position = trans.TransformPoint(new Vector3(0, 0.2f, 0.5f));
        
        var rotation = Quaternion.identity;
        if (_machineGunTargets.Count > 0)
        {
            var target = _machineGunTargets[_aimIndex % _machineGunTargets.Count];
            _aimIndex = (_aimIndex + 1) % (_machineGunTargets.Count * 2);
            var v = target.transform.position - position;
            v -= Vector3.Dot(v, bike.transform.up) * bike.transform.up;
            rotation = Quaternion.LookRotation(v.normalized, bike.transform.up);
        }
        else
        {
            rotation = bike.transform.rotation;
        }

        _machineGunTargets.Clear();
        
        MachineGunNetworkSpawn(-1, -1, bike.Controller.playerdID, position, rotation, bike.Gears.CurrentSpeed, 1);
        bike.PickupController.ammo--;
        if (bike.PickupController.ammo <= 0 && !bike.PickupController.keepWeaponWhenEmpty)
        {
            bike.PickupController.CurrentWeapon = Pickup.None;
        }

        return true;
    }

    IEnumerator AIMachineGun(BikeEngine bike)
    {
        yield return Globals.waitForEndOfFrame;
        bike.PickupController.CurrentWeapon = Pickup.None;
    }

    [PunRPC]
    public void MachineGunNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation,
        float speed, int index)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _machineGunPool.Get().GetComponent<MachineGun>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("Laser was active");
        }

        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.index = index;
        m.spawnFrame = frame;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("MachineGunNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed, index);
        }
        
        m.gameObject.SetActive(true);
    }

    #endregion

    #region MISSILE

    /// <summary>
    /// Only AI bikes act on collection, through the AIMissile coroutine shared with homing
    /// missiles.
    /// </summary>
    public void GetMissile(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            StartCoroutine(AIMissile(bike));
        }
    }

    /// <summary>
    /// Fires three missiles offsetFront ahead: the centre one with index 1, one offsetSideStart to
    /// the left with index 0 and one to the right with index 2. This matches the achievement count
    /// of 3.
    /// </summary>
    public bool TriggerMissile(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.Missile)
        {
            return false;
        }

        if (bike == Globals.MainBike)
        {
            Globals.Profile.lastSessionAchievements.missiles += 3;
            Haptics.Instance.PlayOneShot(Haptics.Event.MissileLaunched);
        }
        
        bike.SoundFx(missile.launch);
        MissileNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position + missile.offsetFront * bike.transform.forward, bike.transform.rotation, bike.Gears.CurrentSpeed, 1);
        MissileNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position + missile.offsetFront * bike.transform.forward - missile.offsetSideStart * bike.transform.right, bike.transform.rotation, bike.Gears.CurrentSpeed, 0);
        MissileNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position + missile.offsetFront * bike.transform.forward + missile.offsetSideStart * bike.transform.right, bike.transform.rotation, bike.Gears.CurrentSpeed, 2);
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    /// <summary>
    /// The delay is chosen once from the weapon held at the start. While it runs, each frame: stop
    /// if the race has not started or the bike is gone; a homing missile with a locked target fires
    /// after 0.5 s; a plain missile fires early when the player is in its corridor and not
    /// protected. After the delay a homing missile always fires, while a plain missile waits in 1 s
    /// steps as long as the protected player is still in its corridor.
    /// </summary>
    IEnumerator AIMissile(BikeEngine bike)
    {
        var delay = (bike.PickupController.CurrentWeapon == Pickup.HomingMissile)
            ? HomingMissileAIDelay
            : MissileAIDelay;
        var t0 = Time.time;
        while ((Time.time - t0) < delay)
        {
            if (!Globals.raceStarted || bike == null)
            {
                yield break;
            }
            if (bike.PickupController.CurrentWeapon == Pickup.HomingMissile && targetLocks.ContainsKey(bike) && targetLocks[bike].Locked)
            {
                yield return new WaitForSeconds(0.5f);
                TriggerHomingMissile(bike);
                yield break;
            }
            if (bike.PickupController.CurrentWeapon == Pickup.Missile
                && (!OpponentManager.Instance.aiSettings.IsPlayerProtectedAgainstEnemyAttacks())
                && MissileTargettingPlayer(bike))
            {
                TriggerMissile(bike);
                yield break;
            }
            yield return Globals.waitForEndOfFrame;
        }
        if (bike.PickupController.CurrentWeapon == Pickup.HomingMissile)
        {
            TriggerHomingMissile(bike);
            yield break;
        }
        while (OpponentManager.Instance.aiSettings.IsPlayerProtectedAgainstEnemyAttacks() && MissileTargettingPlayer(bike))
        {
            yield return new WaitForSeconds(1);
        }
        TriggerMissile(bike);
    }

    private bool MissileTargettingPlayer(BikeEngine bike)
    {
        // The test is measured from the firing bike.
        var local = bike.transform.InverseTransformPoint(OpponentManager.Instance.Player.bike.transform.position);
        // Comparing squares is the same as |x| < SpaceBetweenMissiles without a square root or
        // Abs: with spacing 2, x = 1.5 gives 2.25 < 4, so the player is in the corridor.
        return local.z > 0 && local.x * local.x < JMonoSingleton<PickupManager>.Instance.missile.SpaceBetweenMissiles *
            JMonoSingleton<PickupManager>.Instance.missile.SpaceBetweenMissiles;
    }

    [PunRPC]
    public void MissileNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation,
        float speed, int index)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _missilePool.Get().GetComponent<Missile>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("missile was active");
        }

        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.index = index;
        m.spawnFrame = frame;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("MissileNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed, index);
        }
        m.gameObject.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Multiplayer only. Tells the other clients that the item with this network id hit the target
    /// player.
    /// </summary>
    public void TriggerNetworkInformHit(int id, double time, int targetPlayerID)
    {
        if (Globals.GameType == GameType.MultiPlayer)
        {
            _photonView.RPC("NetworkInformHit", RpcTarget.Others, id, time, targetPlayerID);
        }
    }

    [PunRPC]
    public void NetworkInformHit(int id, double time, int targetPlayerID)
    {
        if (targetPlayerID == OpponentManager.Instance.Player.playerdID)
        {
            OpponentManager.Instance.Player.bike.RegisterWeaponHit(id, time, true);
        }
    }

    /// <summary>
    /// Searches the missile pool first and then the laser pool, returning the first item with this
    /// network id, or null when none matches.
    /// </summary>
    public ReplayItem GetReplayItemByNetworkId(int id)
    {
        foreach (var m in _missilePool.Items)
        {
            if (m.GetComponent<ReplayItem>().networkId == id)
            {
                return m.GetComponent<ReplayItem>();
            }
        }

        foreach (var l in _laserPool.Items)
        {
            if (l.GetComponent<ReplayItem>().networkId == id)
            {
                return l.GetComponent<ReplayItem>();
            }
        }

        return null;
    }

    #region HOMINGMISSILE

    /// <summary>
    /// One lock object per bike that holds a homing missile. Created on collection and destroyed on
    /// firing, by DropWeapon or by Cleanup.
    /// </summary>
    private Dictionary<BikeEngine, HomingMissileLock> targetLocks = new Dictionary<BikeEngine, HomingMissileLock>();

    /// <summary>
    /// The lock is parented under _root, so Cleanup removes it. The local player's lock aims from
    /// the camera and every other bike's from the bike. The indexer replaces any lock already
    /// stored for the bike.
    /// </summary>
    public void GetHomingMissile(BikeEngine bike)
    {
        
        var t = Instantiate(homingMissileTarget, _root);
        targetLocks[bike] = t;
        t.Init( bike, bike == OpponentManager.Instance.Player.bike ? Globals.Camera.transform : bike.transform );
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            StartCoroutine(AIMissile(bike));
        }
    }

    /// <summary>
    /// Expects a lock for the bike; the indexer throws if there is none. A lock on the protected
    /// main bike is cleared, so that missile flies with target -1. Only a locked target yields a
    /// player id. The spawn point uses missile.offsetFront, and the lock object is destroyed and
    /// removed after launch.
    /// </summary>
    public bool TriggerHomingMissile(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.HomingMissile)
        {
            return false;
        }

        if (bike == Globals.MainBike)
        {
            Globals.Profile.lastSessionAchievements.missiles++;
            Haptics.Instance.PlayOneShot(Haptics.Event.MissileLaunched);
        }
        var lockT = targetLocks[bike];
        if (lockT.Target == Globals.MainBike && OpponentManager.Instance.aiSettings.IsPlayerProtectedAgainstEnemyAttacks())
        {
            lockT.ClearTarget();
        }
        var target = (lockT.Locked) ? lockT.Target : null;
        var targetId = (target != null) ? OpponentManager.Instance.GetOpponent(target).playerdID : -1;
        HomingMissileNetworkSpawn(-1, -1, bike.Controller.playerdID, bike.transform.position + missile.offsetFront * bike.transform.forward, bike.transform.rotation, bike.Gears.CurrentSpeed, targetId);
        bike.SoundFx(homingMissile.launch);
        Destroy(lockT.gameObject);
        targetLocks.Remove(bike);
        bike.PickupController.CurrentWeapon = Pickup.None;
        return true;
    }

    [PunRPC]
    public void HomingMissileNetworkSpawn(int id, double time, int playerID, Vector3 position, Quaternion rotation,
        float speed, int target)
    {
        if (!Globals.TrackExists)
        {
            return;
        }

        var m = _homingMissilePool.Get().GetComponent<HomingMissile>();
        if (m.gameObject.activeSelf)
        {
            Debug.LogError("Homing missile was active");
        }

        m.playerID = playerID;
        m.launcherSpeed = speed;
        m.target = target;
        m.transform.position = position;
        m.transform.rotation = rotation;
        m.spawnFrame = frame;
        m.networkTime = time;
        m.networkId = id;
        if (Globals.GameType == GameType.MultiPlayer && m.IsNetworkOwned)
        {
            m.networkTime = PhotonNetwork.Time;
            m.networkId = Random.Range(0, 1000000);
            _photonView.RPC("HomingMissileNetworkSpawn", RpcTarget.Others, m.networkId, m.networkTime, playerID, position, rotation, speed, target);
        }

        m.gameObject.SetActive(true);
    }

    /// <summary>
    /// In multiplayer the RPC carries the local player's name as the owner, not ownerName, and the
    /// target is identified by name. In single player the target bike's controller is notified
    /// directly with ownerName.
    /// </summary>
    public void NotifyNetWorkLock(BikeEngine target, string ownerName, HomingMissileLock.LockState state)
    {
        if (Globals.GameType == GameType.MultiPlayer)
        {
            var targetId = OpponentManager.Instance.GetOpponent(target).name;
            _photonView.RPC("NotifyLock", RpcTarget.Others, OpponentManager.Instance.Player.name, targetId, state);
        }
        else
        {
            target.GetComponent<BikePickupController>().NotifyLock(ownerName, state);
        }
    }

    [PunRPC]
    public void NotifyLock(string owner, string target, HomingMissileLock.LockState state)
    {
        if (OpponentManager.Instance.Player.name == target)
        {
            Globals.MainBike.PickupController.NotifyLock(owner, state);
        }
    }

    #endregion

    #region Shield

    /// <summary>
    /// AI bikes raise the shield directly on their own controller, at once when ranked ahead and
    /// after a random ShieldAIDelay otherwise. This path sends no RPC; players go through
    /// TriggerShield instead.
    /// </summary>
    public void GetShield(BikeEngine bike)
    {
        if (bike.currentType == BikeEngine.BikeType.AI)
        {
            if (JMonoSingleton<OpponentManager>.Instance.GetOpponentRankRelativeToPlayer(bike.Controller) > 0)
            {
                bike.PickupController.ActivateShield();
            }
            else
            {
                var seq = DOTween.Sequence();
                seq.AppendInterval(PickupManager.Instance.ShieldAIDelay);
                seq.AppendCallback(() => bike.PickupController.ActivateShield());
            }
        }
    }

    /// <summary>
    /// Activates the shield locally and, in multiplayer, on the other clients. Unlike the other use
    /// handlers it does not clear CurrentWeapon.
    /// </summary>
    public bool TriggerShield(BikeEngine bike)
    {
        if (bike.PickupController.CurrentWeapon != Pickup.Shield)
        {
            return false;

        }

        if (bike == Globals.MainBike)
        {
            Haptics.Instance.PlayOneShot(Haptics.Event.ShieldActivated);
        }
        ShieldNetwork(bike.Controller.playerdID, true);
        return true;
    }

    [PunRPC]
    public void ShieldNetwork(int opponentId, bool owner)
    {
        var o = JMonoSingleton<OpponentManager>.Instance.GetReplayOrRaceOpponentById(opponentId);
        if (o != null)
        {
            o.bike.PickupController.ActivateShield();
        }
        if (Globals.GameType == GameType.MultiPlayer && owner)
        {
            _photonView.RPC("ShieldNetwork", RpcTarget.Others, opponentId, false);
        }
    }

    [PunRPC]
    public void EnergyNetwork(int opponentId, float value, bool owner)
    {
        var o = JMonoSingleton<OpponentManager>.Instance.GetReplayOrRaceOpponentById(opponentId);
        if (o != null)
        {
            o.bike.PickupController.SetEnergy(value);
        }

        if (Globals.GameType == GameType.MultiPlayer && owner)
        {
            _photonView.RPC("EnergyNetwork", RpcTarget.Others, opponentId, value, false);
        }
    }
    #endregion

    public void GetGate(BikeEngine bike)
    {
         OnCrossGate?.Invoke();
    }
    
    public void GetWall(BikeEngine bike)
    {
         OnCrossWall?.Invoke();
    }

    /// <summary>
    /// Asks the other clients to dispose of their copies of the item with this network id.
    /// </summary>
    public void RPCDispose(int id)
    {
        _photonView.RPC("NetworkDispose", RpcTarget.Others, id);
    }

    [PunRPC]
    public void NetworkDispose(int id)
    {
        var items = FindObjectsOfType<ReplayItem>();
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].networkId == id)
            {
                items[i].NetworkDispose();
            }
        }
    }

    /// <summary>
    /// Exclusive bounds on the signed segment distance between an explosion and the camera. Outside
    /// replay the distance is 0, so explosions appear only while x &lt; 0 &lt; y.
    /// </summary>
    [SerializeField] private Vector2 explosionSpawnRange;
    private List<GameObject> _garbage = new List<GameObject>();

    /// <summary>
    /// Instantiates a mine, a missile and a homing missile under parent, activates them, and
    /// destroys them 0.1 s later through a DOTween callback. The list is shared, so a second call
    /// within that time is cleared by the first callback.
    /// </summary>
    public void FxWarmup(Transform parent)
    {
        _garbage.Add(Instantiate(mine, parent).gameObject);
        _garbage.Add(Instantiate(missile, parent).gameObject);
        _garbage.Add(Instantiate(homingMissile, parent).gameObject);
        foreach (var g in _garbage)
        {
            g.SetActive(true);
        }

        var seq = DOTween.Sequence();
        seq.AppendInterval(0.1f);
        seq.AppendCallback(() =>
        {
            foreach (var g in _garbage)
            {
                Destroy(g);
            }

            _garbage.Clear();
        });
    }

    /// <summary>
    /// Destroying _root also removes everything parented under it, such as explosions and locks,
    /// before a fresh root is made. Only the mine and coin pools are hidden. The null checks skip
    /// locks and replay objects that were already destroyed.
    /// </summary>
    public void Cleanup()
    {
        if (_root)
        {
            Destroy(_root.gameObject);
        }

        _root = new GameObject("_weaponRoot").transform;
        _minePool.HideAll();
        _neonCoinsPool.HideAll();
        foreach (var l in targetLocks.Values)
        {
            if (l != null)
            {
                Destroy(l.gameObject);
            }
        }

        targetLocks.Clear();
        foreach (var obj in _replayGarbage)
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        }

        _replayGarbage.Clear();
    }

    public PlayerObserver playerObserverTemplate;

    /// <summary>
    /// In replay, viewIndex is the signed segment distance from the camera to the explosion,
    /// wrapped into (-count/2, count/2]. With 400 segments, explosion 10 and camera 390 give 20,
    /// while explosion 390 and camera 10 give 780 % 400 = 380, which is above 200 and becomes -20.
    /// An explosion inside explosionSpawnRange is drawn under parent, or under _root when parent is
    /// null.
    /// </summary>
    public Transform TriggerExplosion(Pickup type, Vector3 position, Transform parent, BikeEngine bike)
    {
        GameObject explosion = null;
        var isParent = bike != null && bike.transform == parent;
        var isMain = Globals.MainBike == bike;

        var viewIndex = 0;
        if (CurrentState == State.Replay)
        {
            var explosionIndex = Globals.Track.NearestTrackSegment(position);
            var mainIndex = Globals.Track.NearestTrackSegment(Globals.Camera.transform.position);
            viewIndex = ( explosionIndex - mainIndex + Globals.Track.TrackInfo.Count ) % Globals.Track.TrackInfo.Count;
            if (viewIndex > Globals.Track.TrackInfo.Count/2)
            {
                viewIndex -= Globals.Track.TrackInfo.Count;
            }
        }

        if (viewIndex < explosionSpawnRange.y && viewIndex > explosionSpawnRange.x)
        {
            explosion = explosionData.Get(type, isParent, isMain, _standardExplosions, _explosionPools);
            if (explosion != null)
            {
                explosion.transform.SetParent(parent != null ? parent : _root);
                explosion.transform.position = position;
                explosion.SetActive(true);
            }
        }

        if (OnExplosion != null)
        {
            // Distance is rounded to one decimal: 3.47 becomes 35 tenths, so 3.5. The direction is
            // flattened and turned into acos(z) in degrees, negated when x > 0: straight ahead is
            // 0, the bike's right -90, its left +90, behind 180. A point straight above gives a
            // zero vector and so 90.
            var local = Globals.MainBike.transform.InverseTransformPoint(position);
            var dist = 0.1f * Mathf.RoundToInt(local.magnitude * 10);
            local.y = 0;
            local = local.normalized;
            var angle = Mathf.RoundToInt( Mathf.Acos(local.z) * 180 / Mathf.PI );
            if (local.x > 0)
            {
                angle *= -1;
            }

            OnExplosion.Invoke(angle, dist);
        }

        // For a bike-less hazard, the nearest bike within 4 units is treated as hit. Without an
        // OpponentManager, cinematic bikes are searched with the local offset scaled by (1, 0.5,
        // 0.5) and squared distance under 16: offset (1, 2, 4) scales to (1, 1, 2) and gives 6, so
        // it counts.
        if (bike == null) // hazard was not triggered by a bike
        {
            Opponent o = null;
            float maxDist = 4;
            if (JMonoSingleton<OpponentManager>.Exists)
            {
                o = JMonoSingleton<OpponentManager>.Instance.GetNearest(position, maxDist);
            }
            else
            {
                float minDist = maxDist * maxDist;
                var bikes = FindObjectsOfType<BikeCinematicController>();
                for (int i = 0; i < bikes.Length; i++)
                {
                    if (bikes[i].BikeEngine != null)
                    {
                        var d = Vector3.Scale(new Vector3(1, 0.5f, 0.5f),
                            bikes[i].BikeEngine.transform.InverseTransformPoint(position)).sqrMagnitude;
                        if (d < minDist)
                        {
                            minDist = d;
                            o = bikes[i].BikeEngine.Controller;
                        }
                    }
                }
            }
            
            
            if (o != null)
            {
                bike = o.bike;
            }
        }

        // A shielded bike gets no hit effect.
        if (bike != null && !bike.PickupController.HasShield)
        {
            bike.BikeFx.TriggerFx(type);
        }

        return explosion?.transform;
    }

    /// <summary>
    /// View id is ActorNumber × MAX_VIEW_IDS + botId, so taking it modulo MAX_VIEW_IDS recovers
    /// botId on every client. The bot is owned here, recorded in _ownedId so NetworkOwned accepts
    /// it, and sent to the other clients with its serialized random skin.
    /// </summary>
    public PlayerObserver SpawnBot(int botId, Vector3 startPosition, Quaternion startRotation)
    {
        var p = Instantiate(playerObserverTemplate);
        var pv = p.gameObject.GetComponent<PhotonView>();
        var viewId = PhotonNetwork.LocalPlayer.ActorNumber * PhotonNetwork.MAX_VIEW_IDS + botId;
        pv.ViewID = viewId;
        p.playerId = viewId;
        p.playerName = JMonoSingleton<OpponentManager>.Instance.opponentNames[botId];
        p.gameObject.name = $"Net_Bot_{p.playerName}";
        var bs = new VRacer.DataModel.BikeSkin();
        bs.Randomize(JMonoSingleton<OpponentManager>.Instance.opponentSkins[botId]);
        p.skin = bs.Serialize2();
        p.owner = true;
        p.bot = true;
        p.startPosition = startPosition;
        p.startRotation = startRotation;
        _bots.Add(p);
        _ownedId.Add(p.playerId);

        _photonView.RPC("SpawnNetworkBot", RpcTarget.Others, viewId, p.skin);
        return p;
    }

    public List<PlayerObserver> _bots = new List<PlayerObserver>();
    public List<int> _ownedId = new List<int>();

    /// <summary>
    /// True for the local player's id and for bots spawned by this client.
    /// </summary>
    public bool NetworkOwned(int id)
    {
        return id == JMonoSingleton<OpponentManager>.Instance.Player.playerdID || _ownedId.Contains(id);
    }

    [PunRPC]
    public void SpawnNetworkBot(int viewId, string skin)
    {
        JLog($"receiving bot {viewId}");
        var nameIndex = viewId % PhotonNetwork.MAX_VIEW_IDS;
        if (nameIndex < 0 || nameIndex >= JMonoSingleton<OpponentManager>.Instance.opponentNames.Count())
        {
            return;
        }

        foreach (var b in _bots)
        {
            if (b.playerId % PhotonNetwork.MAX_VIEW_IDS == viewId % PhotonNetwork.MAX_VIEW_IDS)
            {
                return;
            }
        }

        var p = Instantiate(playerObserverTemplate);
        p.gameObject.GetComponent<PhotonView>().ViewID = viewId;
        p.playerId = viewId;
        p.playerName = JMonoSingleton<OpponentManager>.Instance.opponentNames[nameIndex];
        p.gameObject.name = $"Net_Bot_{p.playerName}";
        p.skin = skin;
        p.owner = false;
        p.bot = true;
        _bots.Add(p);
    }

    /// <summary>
    /// Destroys every bot still alive and forgets both owned and received bots.
    /// </summary>
    public void KillAllBots()
    {
        foreach (var b in _bots)
        {
            if (b != null)
            {
                Destroy(b.gameObject);
            }
        }
        _bots.Clear();
        _ownedId.Clear();
    }

    /// <summary>
    /// Only the master resends every bot it knows, owned or received, to all other clients. Clients
    /// that already have a bot in that slot drop the duplicate.
    /// </summary>
    public void DispatchBotsToIncomingPlayer()
    {
        if (Globals.photon.IsMaster)
        {
            JLog($"DispatchBotsToIncomingPlayer");
            foreach (var b in _bots)
            {
                _photonView.RPC("SpawnNetworkBot", RpcTarget.Others, b.playerId, b.skin);
            }
        }
    }

    /// <summary>
    /// Destroys the first PlayerObserver whose id has the same remainder modulo MAX_VIEW_IDS,
    /// whether it is a bot or not, and then stops.
    /// </summary>
    public void KillBot(int id)
    {
        var observers = FindObjectsOfType<PlayerObserver>();
        foreach (var ob in observers)
        {
            if (ob.playerId % PhotonNetwork.MAX_VIEW_IDS == id % PhotonNetwork.MAX_VIEW_IDS)
            {
                Destroy(ob.gameObject);
                return;
            }
        }
    }
}
