/*
 * Runs one racing bike for each instance. Each frame the owner calls Process to read input and
 * work out a move, then DoMove to apply it and tilt the visible model. The bike's role picks which
 * private routines run: player, replay, AI, or a remote networked bike. Assigning CurrentMode
 * turns the gear component on or off, resets the bike on EngineOff, and raises the start and stop
 * events. Local bikes write their state into the network observer through Predict and FillState,
 * and remote bikes read that state and blend toward its predictor. Weapon hits, collisions and lap
 * events feed shield checks, energy loss, speed drops, haptics, end-of-race handling and the
 * eliminator rules. The static globalState is shared by every bike and holds the player still
 * while it is Off.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using VRacer.Bike;
using Meltetor;
using Meltetor.VR;
using System;
using System.Collections.Generic;

public class BikeEngine : JMonoBehaviour
{
    /// <summary>
    /// Chooses the branch taken in Process and DoMove. Dark has no case in either switch, so those
    /// two methods do nothing for it.
    /// </summary>
    public enum BikeType
    {
        Player,
        Replay,
        AI,
        Multi,
        Dark
    }

    /// <summary>
    /// Each LateUpdate copies the shared globalState into the per-instance state field.
    /// </summary>
    public enum State
    {
        Off,
        Tutorial,
        Race
    }

    public IExternalHardwareInput externalHardwareInput;
    /// <summary>
    /// Shared by all bikes. While it is Off, Update holds the player still, Process skips the
    /// player, and ProcessInput pins the throttle to neutral 0.5.
    /// </summary>
    public static State globalState;
    public State state;
    public BikeType currentType;
    /// <summary>
    /// Starts at EngineOff, so the first DoReset assigns a value the setter sees as unchanged, and
    /// nothing fires.
    /// </summary>
    private SpeedMode _currentMode = SpeedMode.EngineOff;
    public PlayerObserver photonObserver;
    public ProgressTracker progress;
    public Transform motoRoot, moto;
    public Transform model;
    public Transform trackingReference;
    public Transform idealHeadPosition;

    public event Action OnEngineStart;

    public event Action OnEngineStop;

    public event Action<float> OnReportCollision;

    public event Action OnHitOpponent;

    public event Action OnKillOpponent;

    private Queue<Vector3> _predictions = new Queue<Vector3>();
    /// <summary>
    /// MultiElastic snaps a remote bike to its predictor when the gap is larger than this distance.
    /// Below it, the bike eases toward the predictor instead.
    /// </summary>
    public float maxDistanceFromPrediction = 30;
    public float stickDampening = 0.95f;
    private EngineSoundController _engineSound;
    private BikeFx _bikeFx;
    private BikeFloorCollision _floorCollision;
    private Gears _gears;
    private BikeMoverController _mover;

    public bool debugPause;

    public bool tutorialNoMove = false;

    private Opponent _opponentController;
    private BikePickupController _pickupController;

    /// <summary>
    /// _inputY is the throttle in 0..1 with 0.5 as neutral. A value below 0.5 lights the brake
    /// light. _inputX is steering in -1..1, and ProcessInput scales it down at low speed.
    /// </summary>
    [SerializeField]
    private float _inputY, _inputX = 0;

    /// <summary>
    /// Wheelie pitch in degrees. It loses 1% on each DoMove call and is set to zero by DoReset.
    /// </summary>
    private float _wheeling = 30;

    public Vector2 rotateOnCollision = new Vector2(1, 5);

    public Vector2 wallCollisionForce = new Vector2(1, 20);

    public Vector2 loseSpeed = new Vector2(.05f, 1);

    /// <summary>
    /// In this file only sideCollisionMultiplier (used by ApplyForce) and collisionNoSteeringTime
    /// (used by FillState) are read.
    /// </summary>
    [Serializable]
    public class CollisionSettings
    {
        public float collisionForceDamp = 0.9f;
        public float sideCollisionMultiplier = 2;
        public float collisionNoSteeringTime = 0.3f;
        public float maxForwardVelocity = 0.4f;
        public float maxSidewaysVelocity = 0.2f;
        public float dropSpeedonCollisionFromBehind = 0.2f;
        public float dropSpeedonCollisionFromBehindTime = 0.3f;
    }

    public CollisionSettings collSettings;

    private BikeFxShield _bikeFxShield;
    private Collider _mainCollider;

    private float _bankInput = 0;

    /// <summary>
    /// Records one networked weapon hit by its network id and network time. RegisterWeaponHit
    /// compares these records to spot the same hit reported twice.
    /// </summary>
    private class HitBy
    {
        public double time;
        public int id;

        public HitBy(int i, double t)
        {
            time = t;
            id = i;
        }
    }

    public bool isReplayAtStart = false;
    public bool replayOrientation = false;
    /// <summary>
    /// Holds motoRoot's local position from just before recorded data moved it. OnDrawGizmos draws
    /// it.
    /// </summary>
    public Vector3 _replayPreviousPos;
    public Vector3 _replayNewPos;

    private List<HitBy> _hitList = new List<HitBy>();

    private Vector3 _localAcceleration;

    /// <summary>
    /// The setter acts only when the value changes. EngineOff resets the bike and raises
    /// OnEngineStop only if the gears were enabled. The other three modes raise OnEngineStart only
    /// if the gears were disabled, so EngineOn then Running then EndOfRace raises it once.
    /// </summary>
    public SpeedMode CurrentMode
    {
        get
        {
            return _currentMode;
        }
        set
        {
            if (_currentMode != value)
            {
                // The field must be stored before the switch runs. The EngineOff case calls
                // DoReset, which assigns EngineOff again, and the equality check above then makes
                // that nested assignment a no-op.
                _currentMode = value;
                switch (value)
                {
                    case SpeedMode.EngineOff:
                        DoReset();
                        if (_gears.enabled)
                        {
                            if (OnEngineStop != null)
                            {
                                OnEngineStop();
                            }
                        }
                        _gears.enabled = false;
                        break;
                    case SpeedMode.EngineOn:
                        if (!_gears.enabled)
                        {
                            if (OnEngineStart != null)
                            {
                                OnEngineStart();
                            }
                        }
                        _gears.enabled = true;
                        break;
                    case SpeedMode.Running:
                        if (!_gears.enabled)
                        {
                            if (OnEngineStart != null)
                            {
                                OnEngineStart();
                            }
                        }
                        _gears.enabled = true;
                        break;
                    case SpeedMode.EndOfRace:
                        if (!_gears.enabled)
                        {
                            if (OnEngineStart != null)
                            {
                                OnEngineStart();
                            }
                        }
                        _gears.enabled = true;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public EngineSoundController EngineSound
    {
        get
        {
            return _engineSound;
        }
    }

    /// <summary>
    /// This and the similar getters below look up their component on first use and cache it.
    /// </summary>
    public BikeFx BikeFx
    {
        get
        {
            if (_bikeFx == null)
            {
                _bikeFx = GetComponent<BikeFx>();
            }

            return _bikeFx;
        }
    }

    public BikeFloorCollision FloorCollision
    {
        get
        {
            return _floorCollision;
        }
    }

    /// <summary>
    /// Uses the controller's data when a controller is set and otherwise the observer's data.
    /// OnDestroy reads the portrait through this property.
    /// </summary>
    public PlayerData Data
    {
        get
        {
            if (Controller != null)
            {
                return Controller.data;
            }
            return photonObserver.data;
        }
    }
    private Meltetor.StateMachines.StateMachine _sm;

    public Gears Gears
    {
        get
        {
            if (_gears == null)
            {
                _gears = GetComponentInChildren<Gears>(true);
            }
            return _gears;
        }
    }

    public BikeMoverController Mover
    {
        get
        {
            if (_mover == null)
            {
                _mover = GetComponent<BikeMoverController>();
            }
            return _mover;
        }
    }

    public Opponent Controller
    {
        get => _opponentController;
        set => _opponentController = value;
    }

    public BikePickupController PickupController
    {
        get
        {
            if (_pickupController == null)
            {
                _pickupController = GetComponent<BikePickupController>();
            }
            return _pickupController;
        }
    }

    /// <summary>
    /// Returns the throttle input, not a physical acceleration. LocalAcceleration carries the
    /// measured value for the main bike.
    /// </summary>
    public float Acceleration
    {
        get
        {
            return _inputY;
        }
    }

    public float SideLeaningRaw
    {
        get
        {
            return _inputX;
        }
    }

    public Collider MainCollider
    {
        get
        {
            if (_mainCollider == null)
            {
                _mainCollider = GetComponent<Collider>();
            }
            return _mainCollider;
        }
    }

    [SerializeField]
    private float _bankAmount;

    public float BankAmount
    {
        get
        {
            return _bankAmount;
        }
    }

    public Vector3 LocalAcceleration => _localAcceleration;

    private TransformInterpolator _interpolator;
    protected TransformInterpolator Interpolator
    {
        get
        {
            if (_interpolator == null)
            {
                _interpolator = GetComponent<TransformInterpolator>();
            }
            return _interpolator;
        }
    }

    public Action<Opponent> ExternalController;

    public Action<Opponent, BikeData> ExternalRecorder;

    /// <summary>
    /// The getter takes a snapshot of inputs, speed, bank and motoRoot's local pose for recording.
    /// The setter plays a snapshot back onto every type except AI, and it copies the bank amount
    /// into _inputX so that SideLeaningRaw follows the recorded lean.
    /// </summary>
    public BikeData RecordedData
    {
        get
        {
            return new BikeData(_inputX, _inputY, _gears.CurrentSpeed, _bankInput, _bankAmount, motoRoot.localPosition, motoRoot.localRotation);
        }
        set
        {
            if (currentType != BikeType.AI)
            {
                _inputY = value.forwardLeaningInput;
                _gears.CurrentSpeed = value.speed;
                _bankInput = value.bankInput;
                _bankAmount = value.bankAmount;
                _inputX = _bankAmount;
                _replayPreviousPos = motoRoot.localPosition;
                motoRoot.localPosition = value.Position;
                motoRoot.localRotation = value.Rotation;
            }
        }
    }

    /// <summary>
    /// The setter always calls PostTeleport, so the interpolator does not smooth across the jump
    /// when the model is hidden or shown.
    /// </summary>
    public bool Visible
    {
        get => model != null && model.gameObject.activeInHierarchy;
        set
        {
            if (model != null)
            {
                model.gameObject.SetActive(value);
            }
            PostTeleport();
        }
    }

    /// <summary>
    /// The model starts hidden. Every non-player bike copies the main bike's gear settings. The
    /// engine sound is spawned inactive, and Start decides whether to enable it.
    /// </summary>
    private void Awake()
    {
        progress = new ProgressTracker(transform);
        _floorCollision = GetComponent<BikeFloorCollision>();
        ShowModel(false);

        if (currentType != BikeType.Player)
        {
            Gears.gearSettings = Globals.MainBike.Gears.gearSettings;
        }
        var spawner = GetComponentInChildren<EngineSoundSpawner>();
        if (spawner)
            _engineSound = spawner.Spawn();

        if (_engineSound != null)
        {
            _engineSound.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The player's sound is enabled. A replay bike's sound is enabled only for the first replay
    /// opponent, and only when the replay manager allows audio. Every other bike drops the sound
    /// reference, so later sound calls skip it.
    /// </summary>
    void Start()
    {
        // Each crossing of the start line refills energy and hooks up the eliminator lap handler.
        progress.OnCrossStartLine += () =>
        {
            PickupController.ResetEnergy();
            StartEliminator();
        };
        if (currentType == BikeType.Player)
        {
            _engineSound.gameObject.SetActive(true);
            progress.OnAdvanceStep = JMonoSingleton<PickupManager>.Instance.RefreshPickups;
            progress.OnCrossStartLine += JMonoSingleton<GameManager>.Instance.NotifyOnPlayerCrossStartLine;
        }
        else if (currentType == BikeType.Replay && JServices.Exists<IRaceReplayManager>() && JServices.Get<IRaceReplayManager>().ReplayOpponents.Count > 0 && JServices.Get<IRaceReplayManager>().ReplayOpponents[0].bike == this && _engineSound != null && FindObjectOfType<CineMachineReplayManager>().enableAudioDuringReplay)
        {
            _engineSound.gameObject.SetActive(true);
        }
        else
        {
            _engineSound = null;
        }

        if (currentType == BikeType.AI)
        {
            AI = gameObject.AddComponent<BikeAI>();
        }

        // When the handler's two arguments are equal, the bike drops its weapon and finishes by
        // crossing the line. Only the main bike also notifies the game manager.
        progress.OnNewLap += (int x, int y) =>
        {
            if (x == y)
            {
                JMonoSingleton<PickupManager>.Instance.DropWeapon(this);
                Controller.EndOfRace(Opponent.EndOfRaceMode.CrossFinishLine);
                if (Globals.MainBike == this)
                {
                    JMonoSingleton<GameManager>.Instance.NotifyOnPlayerCrossEndLine();
                }
            }
        };

        // Replay bikes lose their rigidbody and collider, so they never take part in physics
        // contacts.
        if (currentType == BikeType.Replay)
        {
            RemoveCollider();
        }

        DoReset();
    }

    private void Update()
    {
        // The collider is on only for a visible bike, and only when the game is not multiplayer,
        // when the game context enables collisions, or when this is the main bike. For example, a
        // visible remote bike in multiplayer with collisions off gets no collider.
        if (MainCollider != null)
            MainCollider.enabled = ((Globals.GameType != GameType.MultiPlayer)
            || Globals.GameContext.collisions
            || Globals.MainBike == this) && Visible;

        // All bikes re-arm collision detection on the mover every frame, after the player has been
        // frozen if the global state is Off.
        if (globalState == State.Off && currentType == BikeType.Player)
        {
            Mover.SetStill();
        }
        Mover.SetDetectCollision();
    }

    private void OnDestroy()
    {
        Destroy(Data.portrait);
    }

    /// <summary>
    /// Clears the cache field as well. WallCollision checks that field and returns early once it is
    /// null.
    /// </summary>
    private void RemoveCollider()
    {
        Destroy(GetComponent<Rigidbody>());
        Destroy(MainCollider);
        _mainCollider = null;
    }

    /// <summary>
    /// The shield lookup includes inactive children, so a shield that is currently hidden still
    /// supplies the brake light used in LateUpdate.
    /// </summary>
    [ContextMenu("Process")]
    public void Process()
    {
        if (currentType == BikeType.Player && globalState == State.Off)
            return;

        if (_bikeFxShield == null)
        {
            _bikeFxShield = GetComponentInChildren<BikeFxShield>(true);
        }
        switch (currentType)
        {
            case BikeType.AI:
                DoAI();
                break;
            case BikeType.Replay:
                DoReplay();
                break;
            case BikeType.Player:
                DoPlayer();
                break;
            case BikeType.Multi:
                DoMulti();
                break;
        }
    }

    /// <summary>
    /// Only player and AI bikes push their state to the observer here. Remote and replay bikes are
    /// skipped.
    /// </summary>
    public void DoPredictOnStartLine()
    {
        switch (currentType)
        {
            case BikeType.Player:
                Predict();
                break;
            case BikeType.AI:
                Predict();
                break;
        }
    }

    /// <summary>
    /// After the type-specific move, the visible moto takes motoRoot's rotation and is then pitched
    /// by the wheelie angle and rolled by bank times maxBankAngle. For example, a bank of 0.5 with
    /// a 40 degree maximum gives a 20 degree roll.
    /// </summary>
    public void DoMove()
    {
        switch (currentType)
        {
            case BikeType.AI:
                DoAIMove();
                break;
            case BikeType.Replay:
                DoReplayMove();
                break;
            case BikeType.Player:
                DoPlayerMove();
                break;
            case BikeType.Multi:
                DoMultiMove();
                break;
        }
        _wheeling *= 0.99f;
        moto.rotation = motoRoot.rotation;
        moto.Rotate(-_wheeling, 0, _bankAmount * _gears.gearSettings.maxBankAngle, Space.Self);
        // The border sound flag is set only while Running or EndOfRace and while the floor check
        // reports the bike on the borders.
        if (_engineSound && _floorCollision)
            _engineSound.OnBorder = _currentMode != SpeedMode.EngineOn && _currentMode != SpeedMode.EngineOff && _floorCollision.OnBorders;
    }

    /// <summary>
    /// Replay bikes are excluded twice over: they have no case in the switch, and their cached
    /// collider is removed in Start.
    /// </summary>
    public void WallCollision()
    {
        if (_mainCollider == null)
            return;

        switch (currentType)
        {
            case BikeType.Player:
            case BikeType.AI:
            case BikeType.Multi:
                Mover.WallCollision();
                break;
        }
    }

    void LateUpdate()
    {
        // The tracking reference follows motoRoot. It also gains roll only when the comfort
        // setting equals 2, and then by comfortLeaning × bank × maxBankAngle. For example, 0.5 × 1
        // × 40 gives 20 degrees.
        if (currentType == BikeType.Player && trackingReference != null)
        {
            trackingReference.rotation = motoRoot.rotation;
            trackingReference.Rotate(0, 0, (JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfort.Value == 2 ? JMonoSingleton<LocalSettingsManager>.Instance.Settings.comfortLeaning.Value : 0f) * _bankAmount * _gears.gearSettings.maxBankAngle, Space.Self);
        }

        state = globalState;
        // Compares by SpeedMode's underlying values, so every mode declared at or after EngineOn
        // checks the track borders.
        if (CurrentMode >= SpeedMode.EngineOn)
        {
            if (currentType == BikeType.Player || currentType == BikeType.AI)
                _floorCollision.CheckBorders();
        }
        if (_bikeFxShield != null && _bikeFxShield.brakeLight != null)
        {
            _bikeFxShield.brakeLight.SetActive(
                _inputY < .5f && CurrentMode >= SpeedMode.Running
            );
        }

    }

    private int _send = 0;
    private int _frameIndex;
    public bool shouldPredict = false;
    private Transform _predictor;
    /// <summary>
    /// predictionError is the latest distance to the remote predictor. averagePredictionError moves
    /// 5% toward that distance on each MultiElastic call.
    /// </summary>
    public float predictionError = 0, averagePredictionError = 0;
    public BikeAIBase AI;
    private EngineSoundController _sound;

    private void OnDrawGizmos()
    {
        if (AI != null)
            AI.OnDrawGizmos();
        Gizmos.color = Color.cyan;
        Gizmos.DrawCube(_replayPreviousPos, 0.1f * Vector3.one);
        Gizmos.color = Color.red;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, 0.1f * Vector3.one);
        Gizmos.DrawCube(Vector3.forward, 0.1f * Vector3.one);
    }

    /// <summary>
    /// Adds up fixed-step time while ComputeMove reports false. Crossing 0.3 seconds starts the
    /// fall haptic loop.
    /// </summary>
    private float _timeSinceFalling;
    private Shake _bikeShaker;
    public void CheckBoostStart(float boostStartTime)
    {
        if (currentType == BikeType.Player)
            StartCoroutine(BoostStart(boostStartTime));
    }

    /// <summary>
    /// If accelerate was pressed within 50 ms before this call, the boost fires at once. Otherwise
    /// the coroutine waits frame by frame, subtracting deltaTime from boostStartTime, for a press
    /// that is newer than its own start time. If none comes before the time runs out, no boost is
    /// given.
    /// </summary>
    System.Collections.IEnumerator BoostStart(float boostStartTime)
    {
        if (Time.time - externalHardwareInput.PressAccelerateTime < .05f)
        {
            DoBoostStart();
        }
        else
        {
            var start = Time.time;
            for (var t = boostStartTime; t > 0; t -= Time.deltaTime)
            {
                if (externalHardwareInput.PressAccelerateTime < start)
                    yield return new WaitForEndOfFrame();
                else
                {
                    DoBoostStart();
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Fires the gear turbo with false as its argument.
    /// </summary>
    void DoBoostStart()
    {
        Gears.Turbo(false);
        Debug.Log("Boost Start");
    }

    [SerializeField]
    private float _instantAcceleration;

    /// <summary>
    /// The order of steps matters: input feeds banking, banking and input feed the speed update,
    /// and ComputeMove then uses the new bank amount.
    /// </summary>
    private void DoPlayer()
    {
        ProcessInput();
        UpdateBanking(_inputX);
        UpdateSpeed();
        try
        {
            // Any exception from this lookup is swallowed, so a missing track, helper or material
            // does not stop the rest of the frame.
            Globals.Track.TrackHelper.sharedMaterial.SetFloat("_Speed", Gears.CurrentSpeedWithoutTurbo);
        }
        catch (Exception)
        {
        }

        if (!Mover.ComputeMove(_bankAmount, null))
        {
            // This condition is true only on the single step where the total crosses 0.3 seconds,
            // so the loop starts once per fall.
            if (_timeSinceFalling < 0.3f && _timeSinceFalling + Time.fixedDeltaTime >= 0.3f)
            {
                JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.Fall, 1, 0);
            }
            _timeSinceFalling += Time.fixedDeltaTime;
        }
        else
        {
            // Landing after a fall of at least 0.3 seconds stops the fall loop and plays a landing
            // shot.
            if (_timeSinceFalling >= 0.3f)
            {
                JMonoSingleton<Haptics>.Instance.StopLoop(Haptics.Event.Fall);
                JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.AirCtrlLDown, 1, 0);
            }
            _timeSinceFalling = 0;
        }
        // A negative bank drives the right-lean channel and a positive bank drives the left-lean
        // channel. Impulse strength is instant acceleration over 30, so 15 gives 0.5. Engine
        // rumble fades out by speed 10, and wind rises from speed 10 to 210, so speed 110 gives
        // 0.5.
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.BikeLeaningRight, Mathf.Clamp01(-_bankAmount), 0, true);
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.BikeLeaningLeft, Mathf.Clamp01(_bankAmount), 0, true);
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.BikeImpulseForward, Mathf.Clamp01(_instantAcceleration / (30)), 0, true);
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.BikeImpulseBackwards, Mathf.Clamp01(-_instantAcceleration / (30)), 0, true);
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.EngineRumbleSoft, Mathf.Clamp01(1 - _gears.CurrentSpeed / 10), 0, true);
        JMonoSingleton<Haptics>.Instance.PlayLoop(Haptics.Event.WindSound, Mathf.Clamp01((_gears.CurrentSpeed - 10) / 200), 0, true);
    }

    /// <summary>
    /// After the move, the state is pushed to the observer and the recorder receives a snapshot.
    /// </summary>
    private void DoPlayerMove()
    {
        Mover.DoMove();
        Predict();
        if (ExternalRecorder != null)
            ExternalRecorder(_opponentController, RecordedData);

        if (Globals.MainBike == this)
        {
            if (_bikeShaker == null)
            {
                _bikeShaker = GetComponentInChildren<Shake>();
            }
            if (_bikeShaker != null)
            {
                // For the main bike, local acceleration is the shaker's vector with z replaced by
                // the gear acceleration, or by twice the turbo transmission while a turbo is
                // active.
                _localAcceleration = _bikeShaker.shakeAcceleration;
                _localAcceleration.z = _gears.AccelerationSinceLastFrame;
                if (_gears.TurboTransmission > 0)
                {
                    _localAcceleration.z = 2 * _gears.TurboTransmission;
                }
            }
        }

        // Lerp clamps its t, so a throttle of 0.5 or less gives 5 and a full throttle gives 10.
        // The second channel below uses 15 as its top. Riding on the borders forces 30, and a
        // paused game forces 0.
        float val = CurrentMode == SpeedMode.EngineOn || CurrentMode == SpeedMode.Running ? Mathf.Lerp(5, 10, 2 * (_inputY - 0.5f)) : 0;
        if (_floorCollision.OnBorders)
            val = 30;
        if (Time.timeScale == 0) val = 0;
        JMonoSingleton<Haptics>.Instance.SetContinuous(true, Mathf.FloorToInt(val));

        val = CurrentMode == SpeedMode.EngineOn || CurrentMode == SpeedMode.Running ? Mathf.Lerp(5, 15, 2 * (_inputY - 0.5f)) : 0;
        if (_floorCollision.OnBorders)
            val = 30;
        if (Time.timeScale == 0) val = 0;
        JMonoSingleton<Haptics>.Instance.SetContinuous(false, Mathf.FloorToInt(val));
    }

    /// <summary>
    /// A replay only snaps to the floor while its engine is off. Once running, it is moved only in
    /// DoReplayMove.
    /// </summary>
    private void DoReplay()
    {
        if (_currentMode == SpeedMode.EngineOff)
        {
            AdjustToTrack();
            return;
        }
    }

    /// <summary>
    /// The external controller runs before the speed update reads _inputY.
    /// </summary>
    private void DoReplayMove()
    {
        if (ExternalController != null)
            ExternalController(_opponentController);

        Gears.UpdateSpeed(_inputY);
        RaycastHit hit;
        // The ray starts 5 units above the root and reaches 20 units down. A hit nearer than 5
        // means the floor is above the root, so the root is lifted by the difference. For example,
        // a hit at 4.2 lifts it by 0.8.
        if (Physics.Raycast(motoRoot.position + 5 * motoRoot.transform.up, -motoRoot.transform.up, out hit, DOWNDISTANCE, Track.TrackAndBorderMask))
        {
            float displacement = hit.distance - 5;

            if (displacement < 0)
                motoRoot.Translate(0, -displacement, 0, Space.Self);
            AdjustGhostBank(true);
        }
    }

    private const float UPFROMBIKE = 5;
    private const float DOWNDISTANCE = 20;

    /// <summary>
    /// Multiplayer here
    /// </summary>
    private void DoMulti()
    {
        var state = photonObserver != null ? photonObserver.state : null;
        ShowModel(state.inRace);
        BikeFx.EnableEngineSound(state.inRace);
        BikeFx.UpdateEngineSoundVolume(state.speed / 100f);
        // While the engine is off, the bike copies the networked pose, snaps it to the floor, and
        // takes the remote speed mode once the remote bike is in the race.
        if (_currentMode == SpeedMode.EngineOff)
        {
            if (photonObserver != null)
            {
                transform.position = photonObserver.state.position;
                transform.rotation = photonObserver.state.rotation;
            }
            AdjustToTrack();
            if (state.inRace)
            {
                CurrentMode = (SpeedMode)state.speedMode;
            }
            return;
        }

        if (!state.inRace)
            return;

        // The remote inputs are clamped to the ranges that local input uses. ProcessInput then
        // applies the same speed scaling and end-of-race easing to them.
        _inputX = Mathf.Clamp(state.inputX, -1, 1);
        _inputY = Mathf.Clamp01(state.inputY);

        ProcessInput();

        UpdateBanking(_inputX);
        UpdateSpeed();

        state.Predict();
        // Speed moves 10% of the way toward the remote speed on each call. This softens jumps when
        // a network update arrives.
        Gears.CurrentSpeed = Mathf.Lerp(Gears.CurrentSpeed, state.speed, 0.1f);

        if (Mover.ComputeMove(_bankAmount, MultiElastic))
        {
            AdjustGhostBank();
        }
    }

    private void DoMultiMove()
    {
        Mover.DoMove();

        if (ExternalRecorder != null)
            ExternalRecorder(_opponentController, RecordedData);
    }

    /// <summary>
    /// For example, with a maximum of 30, an error of 40 snaps to the predictor. An error of 10
    /// moves 2% of the gap, which is 0.2 units, and also slerps rotation by 2%.
    /// </summary>
    private void MultiElastic(Transform tr)
    {
        predictionError = (tr.position - PlayerRemoteState._predictor.position).magnitude;
        averagePredictionError = Mathf.Lerp(averagePredictionError, predictionError, 0.05f);

        if (predictionError > maxDistanceFromPrediction)
        {
            tr.position = PlayerRemoteState._predictor.position;
            tr.rotation = PlayerRemoteState._predictor.rotation;
        }
        else
        {
            tr.position = Vector3.Lerp(tr.position, PlayerRemoteState._predictor.position, 0.02f);
            tr.rotation = Quaternion.Slerp(tr.rotation, PlayerRemoteState._predictor.rotation, 0.02f);
        }
    }

    /// <summary>
    /// Writes this bike's state into the observer. Nothing happens when there is no observer.
    /// </summary>
    public void Predict()
    {
        if (photonObserver != null)
        {
            FillState(photonObserver.state);
        }
    }

    private void FillState(PlayerRemoteState state)
    {
        state.inRace = Visible;
        state.fullProgress = progress.Full;
        state.speedMode = (short) CurrentMode;
        // A hidden bike reports a parking spot 500 units below the origin, offset by 3 × its actor
        // number along x. For example, actor 2 is reported at (6, -500, 0).
        state.position = Visible ? transform.position : -500f * Vector3.up + (float)(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber * 3) * Vector3.right;
        state.rotation = Visible ? transform.rotation : Quaternion.identity;
        // Inputs and bank are shared only while Running. In every other mode they are reported as
        // zero, but speed is still sent.
        if (CurrentMode == SpeedMode.Running)
        {
            state.accelerationPerFrame = Gears.AccelerationSinceLastFrame;
            state.inputX = _inputX;
            state.inputY = _inputY;
            state.speed = Gears.CurrentSpeed;
            state.bankAmount = _bankAmount;
        }
        else
        {
            state.accelerationPerFrame = 0;
            state.inputX =  0;
            state.inputY =  0;
            state.speed = Gears.CurrentSpeed;
            state.bankAmount = 0;
        }
        state.maxRotationSpeed = Gears.MaxRotationSpeed;
        // Within collisionNoSteeringTime of the last strong sideways push, the reported rotation
        // factor is halved.
        state.rotationFactor = Time.time - lastForce > collSettings.collisionNoSteeringTime ? 1 : 0.5f;
    }

    public float collisionSafety;

    /// <summary>
    /// While the engine is off, the AI bike only stays on the floor. Otherwise it runs the same
    /// input, banking, speed and move steps as the player, with the AI's pull toward the track.
    /// </summary>
    private void DoAI()
    {
        if (_currentMode == SpeedMode.EngineOff)
        {
            AdjustToTrack();
            return;
        }

        AI.Process();
        ProcessInput();
        UpdateBanking(_inputX);
        UpdateSpeed();
        if (Mover.ComputeMove(BankAmount, AI.ElasticToTrack))
        {
            AdjustGhostBank();
        }
    }

    private void DoAIMove()
    {
        Mover.DoMove();
        Predict();

        if (ExternalRecorder != null)
            ExternalRecorder(_opponentController, RecordedData);
    }

    private void ProcessInput()
    {
        // At the end of the race, or with no energy left, the hardware throttle is ignored and
        // eased toward neutral.
        bool endOfRace = _currentMode == SpeedMode.EndOfRace || PickupController.Energy == 0;

        if (externalHardwareInput != null)
        {
            var input = externalHardwareInput.GetInput(ControlMode.Head);
            _inputX = input.x;
            if (!endOfRace)
            {
                // A throttle exactly at centre, within 0.001 of 0.5, is replaced by the main
                // bike's auto-brake. For example, autoBrake 0.2 gives 0.4.
                if (Mathf.Abs( input.y - 0.5f) < 0.001f)
                {
                    _inputY = 0.5f - Globals.MainBike.Gears.gearSettings.autoBrake * 0.5f;
                }
                else
                {
                    _inputY = input.y;
                }
            }
        }
        if (endOfRace)
        {
            _inputY = Mathf.Lerp(_inputY, 0.5f, 0.05f);
        }

        // Steering ramps up linearly from speed 5 to speed 30. Speed 17.5 halves it, and any speed
        // at or below 5 removes it.
        _inputX *= Mathf.Clamp01((_gears.CurrentSpeed - 5f) / (30 - 5));

        if (globalState == State.Off)
            _inputY = 0.5f;

        // In multiplayer, once the race clock passes one second, a Running bike that is still at
        // lap -1 gets at least 0.6 throttle.
        if (_currentMode == SpeedMode.Running && Globals.GameContext.gameType == GameType.MultiPlayer && progress.CurrentLap == -1 && JMonoSingleton<TimeManager>.Instance.CurrentRaceTime > 1)
            _inputY = Mathf.Max(_inputY, .6f);
    }

    public void DoReset()
    {
        // If the bike is not already off, this assignment runs DoReset again from inside the
        // setter, so the rest of this body runs once nested and then once more here.
        CurrentMode = SpeedMode.EngineOff;

        if (Controller != null && currentType == BikeType.AI)
        {
            if (AI == null)
            {
                AI = gameObject.AddComponent<BikeAI>();
            }
            AI.Init(Controller);
        }
            

        _bankAmount = 0;
        _bankInput = 0;
        _localAcceleration = Vector3.zero;
        
        // The mover and gears are reset before the moto takes motoRoot's rotation, so the visible
        // model starts upright and aligned.
        Mover.Init(currentType);
        Gears.DoReset();
        moto.rotation = motoRoot.rotation;
        _wheeling = 0;

        if (trackingReference != null)
        {
            trackingReference.rotation = motoRoot.rotation;
        }

        if (_engineSound)
        {
            _engineSound.OnBorder = false;
            _engineSound.OnCurb = false;
        }
        _worldSpaceSpeed = Vector3.zero;
        PickupController.DoReset();

        if (currentType == BikeType.Player)
        {
            JMonoSingleton<Haptics>.Instance.Clear();
            Mover.SetStill();
        }
        if (_floorCollision)
            _floorCollision.distanceFromTrack = 0;

        // Only the main bike clears the track shader speed, and only when the track and its helper
        // exist.
        if (Globals.MainBike == this && Globals.Track != null && Globals.Track.TrackHelper != null)
            Globals.Track.TrackHelper.sharedMaterial.SetFloat("_Speed", 0);

        PostTeleport();
    }

    /// <summary>
    /// Tells the interpolator that the bike jumped, so it does not blend from the old pose.
    /// </summary>
    public void PostTeleport()
    {
        if (Interpolator != null)
        {
            Interpolator.OnDidTeleport();
        }
    }

    /// <summary>
    /// Two-stage smoothing: the bank input moves halfway to the raw input, then the bank amount
    /// moves toward its negative by bankDamp. For example, input 1 from rest with bankDamp 0.1
    /// gives a bank input of 0.5 and a bank amount of -0.05.
    /// </summary>
    private void UpdateBanking(float input)
    {
        float actualLerpTime = 0.5f;

        _bankInput = Mathf.Lerp(_bankInput, input, actualLerpTime);
        _bankAmount = Mathf.Lerp(_bankAmount, -_bankInput, _gears.gearSettings.bankDamp);
    }

    Vector3 _worldSpaceSpeed;

    /// <summary>
    /// The smoothed result feeds the impulse haptics. At the end of the race, or with no energy,
    /// the gears get neutral throttle and the result is blended 20%. In the later running modes the
    /// transmission is updated first and the result is blended 10%. In every other mode it is zero.
    /// </summary>
    private void UpdateSpeed()
    {
        if (CurrentMode == SpeedMode.EndOfRace || PickupController.Energy == 0)
        {
            _instantAcceleration = Mathf.Lerp(_instantAcceleration, _gears.UpdateSpeed(.5f), 0.2f);
        }
        else if (CurrentMode > SpeedMode.EngineOn)
        {
            // Without a floor-collision component, the bike counts as on the track with no sand.
            _gears.UpdateTransmission(_floorCollision != null ? _floorCollision.distanceFromTrack : 0, _floorCollision != null ? _floorCollision.onSand : false, _bankAmount);
            _instantAcceleration = Mathf.Lerp(_instantAcceleration, _gears.UpdateSpeed(_inputY), 0.1f);
        }
        else
        {
            _instantAcceleration = 0;
        }
    }

    public void AdjustToTrack()
    {
        Mover.SnapToFloor();
    }

    /// <summary>
    /// Shifts the model sideways in proportion to bank, with an optional floor offset. For example,
    /// a bank of -0.5 with an adaptation of 0.4 gives x = -0.2.
    /// </summary>
    private void AdjustGhostBank(bool verticalOffset = false)
    {
        model.localPosition = _bankAmount * _gears.gearSettings.bankingModelAdaptation * Vector3.right + (verticalOffset ? _gears.gearSettings.floorOffset : 0) * Vector3.up;
    }

    /// <summary>
    /// The eliminator handler is always removed. Replay bikes only fade, and only outside replay
    /// viewing, and their mode is left unchanged. A multiplayer AI reports its arrival and final
    /// time over the network.
    /// </summary>
    public void EndOfRace(Opponent.EndOfRaceMode mode, Action callback = null)
    {
        StopEliminator();
        if (currentType == BikeType.Replay && !JServices.Get<IRaceReplayManager>().IsReplay)
        {
            GetComponent<BikeFade>().EndOfRaceFade(null);
        }

        if (currentType == BikeType.AI && Globals.GameType == GameType.MultiPlayer)
        {
            JMonoSingleton<MultiGameStateController>.Instance.TriggerRPCArrivedCommand(photonObserver.playerId, progress.FinalTimeInt);
        }

        if (currentType != BikeType.Replay)
        {
            // Instant stops recording and cuts the engine at once. Any other mode runs the timed
            // wind-down.
            if (mode == Opponent.EndOfRaceMode.Instant)
            {
                ExternalRecorder = null;
                CurrentMode = SpeedMode.EngineOff;
            }
            else
            {
                StartCoroutine(DoEndOfRace(mode, callback));
            }
        }
    }

    System.Collections.IEnumerator DoEndOfRace(Opponent.EndOfRaceMode mode, Action callback = null)
    {
        // A player crossing the finish line keeps the engine in EndOfRace, where UpdateSpeed feeds
        // it neutral throttle. Every other case decelerates over 3 and switches the engine off
        // when the deceleration finishes.
        CurrentMode = SpeedMode.EndOfRace;
        if (!(mode == Opponent.EndOfRaceMode.CrossFinishLine && currentType == BikeType.Player))
            _gears.Decelerate(3, 0, () => { CurrentMode = SpeedMode.EngineOff; });
        // After three seconds the recorded race time is stamped, recording stops, and the callback
        // runs.
        yield return new WaitForSeconds(3);

        if (Controller.RecordAnim != null)
        {
            Controller.RecordAnim.raceTime = JMonoSingleton<TimeManager>.Instance.CurrentRaceTime;
        }

        ExternalRecorder = null;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Keeps the observer's inRace flag in step with visibility, so remote copies hide or show as
    /// well.
    /// </summary>
    public void ShowModel(bool state)
    {
        Visible = state;
        if (photonObserver != null)
            photonObserver.state.inRace = Visible;
    }

    public void Announce(AnnounceEvent type, bool now = false)
    {
        if (_engineSound)
        {
            _engineSound.Announce(type, now);
        }
    }

    public void SoundFx(SimpleAudioEvent clip)
    {
        if (BikeFx)
        {
            BikeFx.SoundFx(clip);
        }
    }

    /// <summary>
    /// Without the double-hit check, the hit is only logged. With it, and only for positive ids, a
    /// repeat of the last id within 0.15 seconds is dropped as a duplicate. For example, times
    /// 10.00 and 10.10 are 0.10 apart. A later repeat instead clears the list and replays that
    /// missile's collision. A non-positive id with the check is ignored entirely.
    /// </summary>
    public void RegisterWeaponHit(int networkId, double networkTime, bool checkDoubleHit)
    {
        if (!checkDoubleHit)
        {
            _hitList.Add(new HitBy(networkId, networkTime));
            return;
        }
        if (checkDoubleHit && networkId > 0)
        {
            if (_hitList.Count > 0)
            {
                if (_hitList[_hitList.Count - 1].id == networkId)
                {
                    if (networkTime - _hitList[_hitList.Count - 1].time < 0.150)
                    {
                        _hitList.Clear();
                        return;
                    }
                    else
                    {
                        _hitList.Clear();
                        var itr = JMonoSingleton<PickupManager>.Instance.GetReplayItemByNetworkId(networkId);
                        if (itr != null)
                        {
                            var miss = (itr as MissileBase);
                            // The replayed missile is placed 3 units behind the bike along the
                            // missile's own forward, then checks for a collision.
                            miss.transform.position = transform.position - 3 * miss.transform.forward;
                            miss.CheckCollision();
                            _hitList.Clear();
                            return;
                        }
                    }
                }
            }
            _hitList.Add(new HitBy(networkId, networkTime));
        }
    }

    public void MissileCollision(int networkId, double networkTime, float forwardFactor, float sideFactor, float damageFactor)
    {
        // A multiplayer player logs the hit without the duplicate check.
        if (Globals.GameType == GameType.MultiPlayer && currentType == BikeType.Player)
            RegisterWeaponHit(networkId, networkTime, false);
        if (!PickupController.HasShield)
        {
            // The new velocity is speed × (forward × forwardFactor + bank × right × sideFactor).
            // ApplyForce splits it into forward speed and a sideways push.
            Vector3 newSpeed = _gears.CurrentSpeed * (transform.forward * forwardFactor + _bankAmount * transform.right * sideFactor);
            ApplyForce(newSpeed);

            _lastHitTime = Time.time;

            Gears.DropSpeed(damageFactor, JMonoSingleton<OpponentManager>.Instance.aiSettings.GetDropSpeedTime());
        }
    }

    public float LastMissileHitTime => _lastHitTime;

    /// <summary>
    /// With a shield, only the shield haptics play, and only on the main bike. Without one, energy
    /// is removed, the non-null effect callback runs, and the bike shakes. The local player is
    /// credited with a hit, and with a kill when RemoveEnergy returns true.
    /// </summary>
    public void WeaponHit(float energyDamage, Pickup weaponType, float angle, int weaponOwnerId, Action effect, float hapticTime = .3f)
    {
        if (!PickupController.HasShield)
        {
            _lastHitTime = Time.time;

            bool isDead = PickupController.RemoveEnergy(energyDamage);
            effect();
            BikeFx.Shake();

            if (Globals.MainBike == this)
            {
                JMonoSingleton<Haptics>.Instance.OneShot(false, 100, hapticTime);
                JMonoSingleton<Haptics>.Instance.OneShot(true, 100, hapticTime);

                switch (weaponType)
                {
                    case Pickup.Mine:
                        JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeMineExplosion, 1, angle);
                        break;
                    case Pickup.EMP:
                        JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeMissileExplosion, 1, angle);
                        break;
                    default:
                        JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeHitShoulder, 1, angle);
                        JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeMissileExplosion, 1, angle);
                        break;
                }
            }

            if (weaponOwnerId == JMonoSingleton<OpponentManager>.Instance.Player.playerdID)
            {
                Globals.ScoreDetails.OnHitOpponent();
                if (isDead)
                    Globals.ScoreDetails.OnKillOpponent();
            }
        }
        else
        {
            if (Globals.MainBike == this)
            {
                if (weaponType == Pickup.Mine)
                {
                    JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeShieldMine, 1, angle);
                }
                else
                {
                    JMonoSingleton<Haptics>.Instance.PlayOneShot(Haptics.Event.BikeShieldMissileEMP, 1, angle);
                }
            }
        }
    }

    /// <summary>
    /// Time of the last sideways push stronger than 10. FillState reads it to cut steering.
    /// </summary>
    private float lastForce;

    /// <summary>
    /// The forward component becomes the gear speed, clamped so that reverse becomes 0. The
    /// sideways component is multiplied and stored. For example, a side component of 6 with a
    /// multiplier of 2 gives 12, which is over 10 and records the time.
    /// </summary>
    private void ApplyForce(Vector3 newSpeed, bool loseControl = true)
    {
        _gears.CurrentSpeed = Mathf.Clamp(Vector3.Dot(motoRoot.forward, newSpeed), 0, _gears.gearSettings.MaxPossibleSpeed);
        _worldSpaceSpeed = collSettings.sideCollisionMultiplier * Vector3.Dot(motoRoot.right, newSpeed) * motoRoot.right;

        if (loseControl)
        {
            if (_worldSpaceSpeed.magnitude > 10)
            {
                lastForce = Time.time;
            }
        }
    }

    public void OnCollision(int type)
    {
        // Energy is lost only when the collision sound actually played.
        if (BikeFx.PlayCollisionSound(type))
            if (!PickupController.HasShield)
            {
                PickupController.RemoveEnergy(PickupController.hitDamage);
            }
    }

    /// <summary>
    /// _lastHitTime is set by both missile and weapon hits and is exposed as LastMissileHitTime.
    /// </summary>
    private float _collisionSoundTime, _lastHitTime;

    private void StartEliminator()
    {
        // The lap handler is hooked up only for AI and player bikes in Eliminator mode.
        if (currentType == BikeType.AI || currentType == BikeType.Player)
        {
            if (Globals.GameMode == GameMode.Eliminator)
                progress.OnNewLap += EliminatorNewLap;
        }
    }

    private void EliminatorNewLap(int x, int y)
    {
        // The bike in rank count - lap + 1 is eliminated. For example, with 8 racers, lap 1
        // eliminates rank 8 and lap 2 eliminates rank 7.
        if (Controller.rankInRace == JMonoSingleton<OpponentManager>.Instance.RaceOpponents.Count - x + 1)
        {
            int rank = Controller.rankInRace;
            EndOfRace(Opponent.EndOfRaceMode.CrossFinishLine, () =>
            {
                if (Globals.MainBike != this)
                {
                    Visible = false;
                    RemoveCollider();
                }
                // The forced final time is rank × 10000, so rank 7 gets 70000. This sorts
                // eliminated bikes by the lap at which they went out.
                progress.ForceFinalTime( rank * 10000);
            });
            if (Globals.MainBike == this)
            {
                JMonoSingleton<GameManager>.Instance.NotifyOnPlayerCrossEndLine();
                //must set every rank as a final time as it might not have crossed the finish line due to the gap between players
                foreach (var p in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
                {
                    if (p.rankInRace < rank)
                    {
                        p.bike.progress.ForceFinalTime(p.rankInRace*10000);
                    }
                }
            }
            
        }


    }

    /// <summary>
    /// Removing a handler that was never added leaves the event unchanged, so this is safe to call
    /// on every end of race.
    /// </summary>
    private void StopEliminator()
    {
        progress.OnNewLap -= EliminatorNewLap;
    }
}
