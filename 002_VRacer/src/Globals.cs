/*
 * Static access point for game-wide state: cameras, build settings, game context, profile, score
 * details, track, bike and race results. Most static properties wrap fields of the instance or
 * cache a value found or copied on first use, so they need the instance to exist. Awake installs
 * the log filter, makes physics script-driven, turns the UI camera on and the game camera off, and
 * in VR parents camera stackers to the rig. Update steps physics in Once mode and polls the neon
 * flag. PositionView moves the rig between the UI and the bike.
 */
using System;
using System.Collections.Generic;
using Meltetor;
using Meltetor.UI;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.XR.Management;
using VRacer;
using VRacer.UI.View;

public class Globals : JMonoSingleton<Globals>
{
    /// <summary>
    /// Static wrapper over the instance field; PositionView reads it to place the rig in UI mode.
    /// </summary>
    public static Vector3 UiRootPosition
    {
        get { return Instance.uiRootPosition; }
        set { Instance.uiRootPosition = value; }
    }

    /// <summary>
    /// Outside VR, Awake replaces this with uiScenePosition.
    /// </summary>
    public Vector3 uiRootPosition = new Vector3(0, -1000, 0);
    public Vector3 uiScenePosition = new Vector3(0, -1000, 0);
    /// <summary>
    /// Zero means not measured yet: PositionView computes and stores the offset the first time it
    /// places the rig on the bike.
    /// </summary>
    public static Vector3 BikeRigPositionOffset
    {
        get { return Instance.bikeRigOffset; }
        set { Instance.bikeRigOffset = value; }
    }
    public Vector3 bikeRigOffset = Vector3.zero;

    public float raceLineTension = 100f;
    public int raceLineIteration = 1000;
    public static int CreditDisplayMultiplier = 100;

    /// <summary>
    /// Stored credits are multiplied for display and grouped with thousands separators from the
    /// current culture, so 1234 shows as "123,400" with the default multiplier of 100 and comma
    /// grouping.
    /// </summary>
    static public string FormatCredit(int amount)
    {
        return (CreditDisplayMultiplier * amount).ToString("#,0");
    }

    /// <summary>
    /// Created in Awake and reused by DoWait for zero-length waits, so a Wait(0) before Awake has
    /// nothing to yield.
    /// </summary>
    public static WaitForEndOfFrame waitForEndOfFrame;
    public bool forceNoVRinEditor = false;
    public Camera uiCamera;
    public Camera gameCamera;
    public Camera hudCamera;

    /// <summary>
    /// Filled from the instance fields on first access; if a field is unassigned, the cache stays
    /// null and is re-read on every access.
    /// </summary>
    static Camera _uiCamera;
    static Camera _gameCamera;
    static Camera _hudCamera;

    public static bool restart = false;
    public static bool raceStarted = false;

    [SerializeField]
    TrackTurnHelper _turnHelper;

    /// <summary>
    /// Parent of the game camera; every rig placement goes through it.
    /// </summary>
    public static Transform VRRig {
        get {
            return Camera.transform.parent;
        }
    }

    public static Camera Camera {
        get {
            if (_gameCamera == null) {
                _gameCamera = Instance.gameCamera;
            }
            return _gameCamera;
        }
    }

    public static Camera HUDCamera {
        get {
            if (_hudCamera == null) {
                _hudCamera = Instance.hudCamera;
            }
            return _hudCamera;
        }
    }

    public static Camera UICamera {
        get {
            if (_uiCamera == null) {
                _uiCamera = Instance.uiCamera;
            }
            return _uiCamera;
        }
    }

    /// <summary>
    /// Toggles through the camera's CameraStacker, which must be present. Enabling also makes it
    /// the main VR camera, while disabling leaves the main camera unchanged.
    /// </summary>
    public static void EnableCamera (Camera camera, bool state)
    {
        camera.gameObject.GetComponent<CameraStacker>().Enable(state);
        if (state) {
            VRMainCamera.Main = camera;
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true in multiplayer with collisions, with AI
    /// opponents, or while a replay plays.
    /// </summary>
    public static bool DontFadeOpponentsDuringRace => 
        GameType == GameType.MultiPlayer && GameContext.collisions || 
        OpponentsAreAI ||
        JServices.Exists<IRaceReplayManager>() && JServices.Get<IRaceReplayManager>().IsReplay;

    public static bool IsTimeTrial => GameMode == GameMode.TimeTrial;

    /// <summary>
    /// AI opponents exist only outside multiplayer and only in the modes IsRankMode accepts.
    /// </summary>
    public static bool OpponentsAreAI => 
        GameType != GameType.MultiPlayer && (
            GameMode == GameMode.Combat || 
            GameMode == GameMode.Eliminator || 
            GameMode == GameMode.FreeForAll
        );

    static bool _neonStyle = false;
    /// <summary>
    /// Reading this raises OnNeonChanged once whenever GameContext.neon differs from the last value
    /// seen; it starts false, so a first read with neon on also fires. Update reads it every frame.
    /// </summary>
    public static bool UseNeonStyle
    {
        get {
            if (GameContext.neon != _neonStyle) {
                _neonStyle = GameContext.neon;
                OnNeonChanged?.Invoke();
            }
            return GameContext.neon;
        }
    }

    public static bool ChallengeIsRank { get { return IsRankMode(GameMode); } }

    public static bool IsRankMode(GameMode mode)
    {
        return mode == GameMode.Combat || mode == GameMode.Eliminator || mode == GameMode.FreeForAll;
    }

    public static TrackTurnHelper TurnHelper => Instance._turnHelper;

    /// <summary>
    /// Assigning the current mode does nothing; a new mode re-initialises the context before
    /// listeners are told.
    /// </summary>
    public static GameMode GameMode {
        get { return GameContext.gameMode; }
        set { 
            if (GameContext.gameMode != value) {
                GameContext.gameMode = value;
                GameContext.Init();
                OnGameModeSet?.Invoke(GameContext.gameMode);
            }
        }
    }

    public static event System.Action<GameMode> OnGameModeSet;
    public static event System.Action OnNeonChanged;

    /// <summary>
    /// Unlike GameMode, every assignment re-initialises the context and raises the event, even when
    /// the type is unchanged.
    /// </summary>
    public static GameType GameType {
        get { return GameContext.gameType; }
        set {
            GameContext.gameType = value;
            GameContext.Init();
            OnGameTypeSet?.Invoke(GameContext.gameType);
        }
    }

    public static event System.Action<GameType> OnGameTypeSet;

    public delegate Track TrackFindDelegate();
    public static TrackFindDelegate TrackFind;
    static string[] modes = new string[] { "timetrial", "eliminator", "combat", "", "", "freeride", "", "neon", "training" };

    /// <summary>
    /// Names are looked up by the enum's integer value, so the array must follow the GameMode
    /// declaration order and a value past its nine entries throws. Combat without weapons is
    /// reported as "race".
    /// </summary>
    public static string GetModeName(GameMode mode, bool raceNoWeapons)
    {
        if(raceNoWeapons == true && mode == GameMode.Combat) 
        {
            return "race";
        }

        return modes[(int)mode]; // GameMode is a C# enum type used as a zero-based index here
    }

    static Track _track;
    /// <summary>
    /// TrackFind is tried first, then Track.FindTrack(false) if the delegate is unset or returns
    /// null. The result is cached until Track is set again; a null result means both are retried on
    /// the next read.
    /// </summary>
    public static Track Track {
        get {
            if (_track == null) {
                if (TrackFind != null) {
                    _track = TrackFind();
                }
                if (_track == null) {
                    _track = Track.FindTrack(false);
                }
            }
            return _track;
        }
        set {
            _track = value;
        }
    }

    /// <summary>
    /// Checks only the cache, so it never starts the lookup and stays false until Track has been
    /// read or set.
    /// </summary>
    public static bool TrackExists {
        get {
            return _track != null;
        }
    }

    static BikeEngine _bike;
    /// <summary>
    /// Cached once found; while no BikeEngine exists the search repeats on each access, which
    /// GameManager's InitSequence relies on when it polls.
    /// </summary>
    public static BikeEngine MainBike {
        get {
            if (_bike == null) {
                _bike = GameObject.FindObjectOfType<BikeEngine>();
            }
            return _bike;
        }
    }

    static VRacer.DataModel.ScoreCalculatorData _calculatorData;
    /// <summary>
    /// Built from a run-time copy of the settings' calculator asset, so changes don't touch the
    /// asset.
    /// </summary>
    public static VRacer.DataModel.ScoreCalculatorData CalculatorData {
        get {
            if (_calculatorData == null) {
                _calculatorData = GameObject.Instantiate<VRacer.DataModel.ScoreCalculatorData>(Settings.scoreCalculator);
            }
            return _calculatorData;
        }
    }

    public RaceEntry raceResult;
    public static RaceEntry RaceResults {
        get {
            return Instance.raceResult;
        }
        set {
            Instance.raceResult = value;
        }
    }

    public VRacer.DataModel.CareerHistoryEntry careerRaceResults;
    public static VRacer.DataModel.CareerHistoryEntry CareerRaceResults {
        get {
            return Instance.careerRaceResults;
        }
        set {
            Instance.careerRaceResults = value;
        }
    }

    static PhotonLauncher _launcher;
    /// <summary>
    /// The search includes inactive objects; while none is found, every access logs an error and
    /// returns null.
    /// </summary>
    public static PhotonLauncher photon {
        get {
            if (_launcher == null) {
                _launcher = GameObject.FindObjectOfType<PhotonLauncher>(true);
            }
            if (_launcher == null) {
                Debug.LogError("No Photon Launcher...");
            }
            return _launcher;
        }
    }

    static VRacer.DataModel.TrackDescData _trackDescData;
    /// <summary>
    /// The copied asset's tracks are then replaced with a Clone() of the source's tracks.
    /// </summary>
    public static VRacer.DataModel.TrackDescData TrackDescData {
        get {
            if (_trackDescData == null) {
                _trackDescData = GameObject.Instantiate<VRacer.DataModel.TrackDescData>(Settings.TrackDataToUse);
                _trackDescData.tracks = Settings.TrackDataToUse.Clone();
            }

            return _trackDescData;
        }
    }

    public static string TrackName {
        get {
            return GameContext.TrackName(TrackDescData);
        }
    }

    public static AISettingsData AISettingsData {
        get {
            return Settings.AiDataToUse;
        }
    }

    public static List<VRacer.DataModel.CareerGraph> CareerList {
        get {
            return Settings.CareerToUse;
        }
    }

    public PropertyController<bool> customTracks = new PropertyController<bool>(false);

    static BuildSettingsData _settings;
    public BuildSettingsData settings;
    public GameObject[] pickupPrefabs;

    /// <summary>
    /// Copy of the instance's settings asset, made on first access. While no Globals instance
    /// exists this returns null, and the copy is made on a later access.
    /// </summary>
    public static BuildSettingsData Settings {
        get {
            if (_settings == null && Globals.Exists) {
                _settings = GameObject.Instantiate<BuildSettingsData>(Globals.Instance.settings);
            }
            return _settings;
        }
    }

    public static ServerType ServerType => Settings.target.type;
    /// <summary>
    /// High-resolution targets load a scene variant with a "_PCVR" suffix, so "Menu" becomes
    /// "Menu_PCVR".
    /// </summary>
    public static string ScenePath(string scene) {
        if (Settings.target.hires) {
            return scene + "_PCVR";
        }
        return scene;
    }

    public VRacer.DataModel.GameContext gameContext;
    public VRacer.DataModel.ScoreDetails scoreDetails;
    public VRacer.DataModel.UserProfile profile;
    public static bool RaceValid;
    public static int xpEarned;
    public static int creditsEarned;

    /// <summary>
    /// Created on first access when the instance has none, so callers get a context whenever the
    /// instance exists.
    /// </summary>
    public static VRacer.DataModel.GameContext GameContext {
        get {
            if (Instance.gameContext == null) {
                Instance.gameContext = new VRacer.DataModel.GameContext();
            }
            return Instance.gameContext;
        }
    }

    /// <summary>
    /// Created and initialised on first access.
    /// </summary>
    public static VRacer.DataModel.ScoreDetails ScoreDetails {
        get {
            if (Instance.scoreDetails == null) {
                Instance.scoreDetails = new VRacer.DataModel.ScoreDetails();
                Instance.scoreDetails.Init();
            }
            return Instance.scoreDetails;
        }
    }

    /// <summary>
    /// Disposes the previous details before replacing them with freshly initialised ones.
    /// </summary>
    public static void NewScoreDetails()
    {
        if (Instance.scoreDetails != null) {
            Instance.scoreDetails.Dispose();
        }
        Instance.scoreDetails = new VRacer.DataModel.ScoreDetails();
        Instance.scoreDetails.Init();
    }

    public static void NotifyGameContextChanged ()
    {
        OnGameContextChanged?.Invoke();
    }
    public static System.Action OnGameContextChanged;

    public static VRacer.DataModel.UserProfile Profile {
        get {
            return Instance.profile;
        }
        set {
            Instance.profile = value;
        }
    }

    /// <summary>
    /// Picked through the settings copy by the context's gearSettingsIndex.
    /// </summary>
    public static GearSettingsData CurrentGearSettings {
        get {
            return Settings.CurrentGearSettings(GameContext.gearSettingsIndex);
        }
    }

    public static GearSettingsData[] GearSettingsList {
        get {
            return Settings.GearSettingsList;
        }
    }

    /// <summary>
    /// Of these values, only Once is acted on in this class: Update steps physics in that mode.
    /// </summary>
    public enum PhysicsMode {
        Always,
        Once,
        Never,
    }

    public PhysicsMode physicsSimulationMode;

    /// <summary>
    /// Write-only. Any assignment, including Never, also makes Unity physics script-driven, so
    /// physics advances only where Physics.Simulate is called, as Update does in Once mode.
    /// </summary>
    public static PhysicsMode SimulationMode {
        set {
            Instance.physicsSimulationMode = value;
            Physics.simulationMode = UnityEngine.SimulationMode.Script;
        }
    }
    public static float cameraRotationOffset = 0;

    /// <summary>
    /// Runs the action after the given seconds on this instance's coroutine; zero waits for the end
    /// of the current frame, and a null action is skipped.
    /// </summary>
    public void Wait (float time, Action action) {
        StartCoroutine(DoWait(time, action));
    }

    System.Collections.IEnumerator DoWait (float time, Action action) {
        if (time == 0) {
            yield return waitForEndOfFrame;
        }
        else {
            yield return new WaitForSeconds(time);
        }
        if (action != null) action();
    }

    public JLogFilter buildLogFilter;

    [SerializeField]
    BuildSettingsData usedSettings;

    /// <summary>
    /// The lazy getters set up the cameras here, so the public camera fields must be assigned
    /// before this runs.
    /// </summary>
    protected override void Awake () {
        if (buildLogFilter != null) {
            JLogBase.SetBuildLogFilter(buildLogFilter);
        }

        LineTools.lineMaterialTemplate = lineMaterialTemplate;
        waitForEndOfFrame = new WaitForEndOfFrame();
        SimulationMode = PhysicsMode.Once;
        Physics.simulationMode = UnityEngine.SimulationMode.Script;
        // Game camera off and UI camera on, so play begins on the UI view.
        EnableCamera(Camera, false);
        EnableCamera(UICamera, true);

        // In VR, every camera stacker and its UI camera move under the rig; outside VR, the UI
        // root takes the scene position instead.
        if (VRInput.isVR) {
            foreach(CameraStacker cameraStacker in GameObject.FindObjectsOfType<CameraStacker>())
            {
                cameraStacker.transform.SetParent(VRRig);
                cameraStacker.uiCamera.transform.SetParent(VRRig);
            }
        }
        else
        {
            uiRootPosition = uiScenePosition;
        }

        // Reading Settings forces the copy to be made and keeps it in a serialized field shown in
        // the Inspector.
        usedSettings = Settings;
    }

    void OnDestroy()
    {
        Debug.Log("Stopping XR...");
        // Stops the XR subsystems, then deinitialises the loader.
        XRGeneralSettings.Instance.Manager.StopSubsystems();
        XRGeneralSettings.Instance.Manager.DeinitializeLoader();
        Debug.Log("XR stopped completely.");
    }

    public bool synchTransforms;

    void Update () {
        Physics.autoSyncTransforms = synchTransforms;
        // In Once mode physics advances by exactly the frame's deltaTime once per frame. Frames
        // with zero deltaTime, such as with timeScale 0, are skipped.
        if (physicsSimulationMode == PhysicsMode.Once) {
            if (Time.deltaTime > 0) {
                Physics.Simulate(Time.deltaTime);
            }
        }
        // Read only to raise OnNeonChanged when the neon flag has changed.
        bool useNeonStyle = UseNeonStyle;
    }

    public Material lineMaterialTemplate;

    /// <summary>
    /// For the UI, the bike returns to the origin and the rig is unparented and placed at the UI
    /// root in the UI controller's space, one unit lower in VR. For the race, the rig becomes a
    /// child of the bike's tracking reference at the stored offset.
    /// </summary>
    public static void PositionView (bool ui)
    {
        if (ui) {
            MainBike.motoRoot.transform.position = Vector3.zero;
            MainBike.motoRoot.transform.rotation = Quaternion.identity;
            VRRig.SetParent(null);
            VRRig.localPosition = UICoreController.Instance.transform.TransformPoint(UiRootPosition) + (VRInput.isVR ? -Vector3.up : Vector3.zero);
            VRRig.localEulerAngles = new Vector3(cameraRotationOffset, 0, 0);
            return;
        }

        // Handle parenting VRRig Tracking point to BikeEngine.trackingReference
        VRRig.SetParent(MainBike.trackingReference);
        VRRig.localEulerAngles = new Vector3(cameraRotationOffset, 0, 0);
        VRRig.localPosition = BikeRigPositionOffset;

        // The first time on the bike, with a zero offset, the rig shifts by the gap from camera to
        // ideal head point. With the head at (0,1.2,0) and the camera at (0,1.5,0.1), it moves by
        // (0,-0.3,-0.1). The resulting local position is stored for later calls.
        if (BikeRigPositionOffset.sqrMagnitude == 0) {
            VRRig.Translate(MainBike.idealHeadPosition.position - Camera.transform.position, Space.World);
            BikeRigPositionOffset = VRRig.transform.localPosition;
        }
    }
}
