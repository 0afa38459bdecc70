using System;
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// The scenes the engine would load, built by hand since no scene files exist: the boot scene
    /// and the additive scenes SceneLoader asks for (MainBike, UI). Each holds only the objects and
    /// serialized settings the game's code finds, requires or dereferences; settings are set by
    /// their own field names, as the engine's serializer does. No art.
    /// </summary>
    public static partial class Scenes
    {
        public const string BootScene = "Boot";

        public static void Register()
        {
            ProjectSettings project = JsonUtility.FromJson<ProjectSettings>(Load<TextAsset>("Settings/Project").text);
            EngineHost.SetLayerNames(project.layers);
            Time.fixedDeltaTime = project.fixedTimestep;
            RegisterTracks();
            EngineHost.RegisterScene(BootScene, BuildBoot);
            EngineHost.RegisterScene("MainBike", BuildMainBike);
            EngineHost.RegisterScene("UI", BuildUI);
            EngineHost.RegisterScene("CustomTrack", BuildCustomTrack);
        }

        // ---- the boot scene ----

        private static void BuildBoot()
        {
            BuildSettingsData settings = Settings();

            // the view: a rig holding the game, HUD and UI cameras (Globals, VRMainCamera, CameraStacker)
            GameObject rig = New("VRRig");
            Camera hudCamera = NewCamera("HUDCamera", rig.transform);
            Camera gameCamera = NewCamera("GameCamera", rig.transform);
            gameCamera.tag = "MainCamera";
            Add<AudioListener>(gameCamera.gameObject);
            Add<VRMainCamera>(gameCamera.gameObject); // the camera under the rig a hand's grab moves
            Add<CameraStacker>(gameCamera.gameObject, c => c.uiCamera = hudCamera);
            Camera uiCamera = NewCamera("UICamera", rig.transform);
            Add<CameraStacker>(uiCamera.gameObject, c => c.uiCamera = hudCamera);
            BuildGizmoView(rig.transform);

            Add<Globals>(New("Globals"), g =>
            {
                g.settings = settings;
                g.gameCamera = gameCamera;
                g.uiCamera = uiCamera;
                g.hudCamera = hudCamera;
                g.pickupPrefabs = new[] { PickupPrefab("Turbo", PickupTypes("Settings/PickupsTurbo"), Pickup.AutoTurbo), PickupPrefab("Weapon", PickupTypes("Settings/PickupsWeapon"), Pickup.RandomWeapon) };
                Set(g, "_turnHelper", Prefab<TrackTurnHelper>("TurnHelper"));
                g.lineMaterialTemplate = new Material(Shader.Find("Unlit/Color"));
            });
            Add<VRRendering>(New("VRRendering"), r => Set(r, "_head", gameCamera.transform));
            Add<PerformanceManager>(New("PerformanceManager"));
            Add<StateManager>(New("StateManager"), m =>
            {
                foreach (string id in new[] { "ui", "game", "training", "photon" })
                {
                    m.initialStateMachines.Add(Load<StateMachine>("StateMachines/" + id));
                }
            });
            Add<JServicesLookUp>(New("JServicesLookUp"));
            Add<AssetLocator>(New("AssetLocator"), a => a.paths = JsonUtility.FromJson<AssetLocatorSettings>(Load<TextAsset>("Settings/AssetLocator").text).paths);
            Add<GameManager>(New("GameManager"));
            Add<ServerManager>(New("ServerManager"));
            BuildNodeServer(settings);
            Add<CheckUnityServices>(New("CheckUnityServices"));
            Add<LocalSettingsManager>(New("LocalSettingsManager"));
            Add<Meltetor.UI.Interface.UIMainController>(New("UIMainController"));
            Add<LocalizationManager>(New("LocalizationManager"));
            Add<ArcadeManager>(New("ArcadeManager"));
            Add<UnlockManager>(New("UnlockManager"));
            Add<AchievementManager>(New("AchievementManager"));
            Add<IAPChecker>(New("IAPChecker"), c =>
            {
                Set(c, "_asset", Load<IAPEntryAsset>("Settings/IAPEntries"));
                Set(c, "_storeSupport", true);
                Set(c, "_ui", StoreTemplate());
            });
            Add<VRMeltetorHelper>(New("VRMeltetorHelper"), h => h.viewRoot = rig.transform);
            Add<Haptics>(New("Haptics"));
            // the screen shown while the game is out of focus: its art is not in the commit, a blank canvas
            GameObject focusLost = NewUI("FocusLost", null);
            Add<Canvas>(focusLost);
            Add<FocusLostController>(New("FocusLostController"), f => f.screenFocusLost = focusLost);
            Add<OVRManager>(rig);
            Add<Passthrough>(New("Passthrough"));

            // the controllers: VRInput with its button mapping, the UI's event system under it, and
            // the hands the input selector reads
            GameObject vrInput = New("VRInput");
            Add<VRInput>(vrInput, v => v.defaultMapping = Load<VRTriggerMap>("Settings/VRMapping"));
            GameObject eventSystem = New("EventSystem", vrInput.transform);
            Add<UnityEngine.EventSystems.EventSystem>(eventSystem);
            Add<VRInputModule>(eventSystem);
            Transform leftHand = New("LeftHandAnchor", rig.transform).transform;
            Transform rightHand = New("RightHandAnchor", rig.transform).transform;
            Add<VRHandedInputSelector>(vrInput, h =>
            {
                h.leftHandAnchor = leftHand;
                h.rightHandAnchor = rightHand;
                h.view = gameCamera;
            });
            BuildRigs(rig.transform, gameCamera, leftHand, rightHand);

            Add<JobManager>(New("JobManager"));
            Add<SavePointManager>(New("SavePointManager"), m => Set(m, "_list", SavePointListTemplate()));
            Add<TrackManager>(New("TrackManager"), t =>
            {
                t.warmup = EngineHost.Asset(() => New("Warmup"));
                t.trackHelperMaterial = new Material(Shader.Find("Unlit/Color"));
            });
            Add<UnityAudioSoundManager>(New("SoundManager"), m => m.defaultUIAudioSource = Add<AudioSource>(New("UIAudioSource", rig.transform)));
            BuildPhoton();

            BuildRaceManagers();
            BuildModes();
            Add<SceneLoader>(New("SceneLoader"));
        }

        private static Camera NewCamera(string name, Transform parent)
        {
            GameObject go = New(name, parent);
            Camera camera = Add<Camera>(go);
            Add<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>(go);
            return camera;
        }

        /// <summary>The build settings asset with the assets it points to.</summary>
        private static BuildSettingsData Settings()
        {
            BuildSettingsData s = Load<BuildSettingsData>("Settings/BuildSettingsData");
            s.trackDataProduction = Load<VRacer.DataModel.TrackDescData>("Settings/Tracks");
            s.aiSettingsProduction = Load<AISettingsData>("Settings/AISettings");
            s.careerProduction = new List<VRacer.DataModel.CareerGraph> { Career("Settings/Career") };
            s.achievementsProduction = Achievements();
            StoreList store = Load<StoreList>("Settings/Store");
            store.list = new List<StoreSectionList> { Load<StoreSectionList>("Settings/StoreBikes") };
            s.storeProduction = store;
            s.progressionProduction = Load<Progression>("Settings/Progression");
            s.gearSettingsProduction = new[] { Load<GearSettingsData>("Settings/GearSettings"), League("Settings/GearSettings450"), League("Settings/GearSettings600") };
            s.bikesProduction = BikeModels();
            s.scoreCalculator = Load<VRacer.DataModel.ScoreCalculatorData>("Settings/ScoreCalculator");
            s.target.type = Target ?? s.target.type;
            return s;
        }


        // ---- the host's input ----

        /// <summary>Holds down or lets go a VRInput button, through the input its mapping reads.</summary>
        public static void SetVRButton(VRInput.Button button, bool down)
        {
            VRTrigger trigger = VRInput.Exists ? VRInput.GetTrigger(button) : null;
            if (trigger == null || trigger.type != VRTrigger.Type.Button)
            {
                Console.WriteLine("no VR mapping for " + button);
            }
            else if (!string.IsNullOrEmpty(trigger.axisName))
            {
                EngineHost.SetButton(trigger.axisName, down);
            }
            else
            {
                EngineHost.SetKey(trigger.keyCode, down);
            }
        }

        /// <summary>Presses a VRInput button through the input its mapping reads, and releases it.</summary>
        public static void PressVRButton(VRInput.Button button)
        {
            VRTrigger trigger = VRInput.Exists ? VRInput.GetTrigger(button) : null;
            if (trigger == null)
            {
                Console.WriteLine("no VR mapping for " + button);
                return;
            }
            if (trigger.type == VRTrigger.Type.Button)
            {
                if (!string.IsNullOrEmpty(trigger.axisName))
                {
                    EngineHost.TapButton(trigger.axisName);
                }
                else
                {
                    EngineHost.TapKey(trigger.keyCode);
                }
            }
        }

        // ---- helpers ----

        /// <summary>The project's settings the game depends on, as Settings/Project.json holds them: the physics step (90 a second, the race timer's rate) and the layer names by index.</summary>
        [Serializable]
        private class ProjectSettings
        {
            public float fixedTimestep;
            public string[] layers;
        }

        /// <summary>AssetLocator's serialized paths, as Settings/AssetLocator.json holds them.</summary>
        [Serializable]
        private class AssetLocatorSettings
        {
            public AssetLocator.PathFinder[] paths;
        }

        private static GameObject New(string name, Transform parent = null, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            if (!active)
            {
                go.SetActive(false);
            }
            return go;
        }

        private static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
        {
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            if (setup != null)
            {
                setup(c);
            }
            return c;
        }

        /// <summary>Sets a serialized field by its own name, private ones too.</summary>
        private static void Set(object target, string field, object value)
        {
            EngineHost.Set(target, field, value);
        }

        /// <summary>An asset of the game's Resources folder; a missing one is an error of the data.</summary>
        private static T Load<T>(string path) where T : Object
        {
            T asset = Resources.Load<T>(path);
            if (asset == null)
            {
                throw new InvalidOperationException("Missing resource " + path + " (" + typeof(T).Name + ") under " + Boot.ResourcesFolder);
            }
            return asset;
        }
    }
}
