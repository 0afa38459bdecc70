using System.Collections.Generic;
using Livery;
using UnityEngine;
using UnityEngine.UI;
using VRacer.Bike;

namespace VRacerStart
{
    /// <summary>
    /// The MainBike scene: the player's bike (BikeEngine), which the game finds as Globals.MainBike,
    /// with the parts its code reads, the weapons' manager the bike reports to, and the livery
    /// system that builds the bike's look from the bike models asset (blank placeholder models).
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildMainBike()
        {
            GameObject bike = Bike("MainBike", BikeEngine.BikeType.Player);

            // the race's managers: the opponents (the player among them, the others made from the
            // bike's template), the ride recorder, replays and their films
            BikeEngine opponent = EngineHost.Asset(() => Bike("Opponent", BikeEngine.BikeType.AI)).GetComponent<BikeEngine>();
            Add<Meltetor.RaceReplayManager>(New("RaceReplayManager"), m => ReplaySetup(m, opponent));
            Add<Meltetor.FilmController>(New("FilmController"));
            Add<OpponentManager>(New("OpponentManager"), o =>
            {
                o.replayTemplate = opponent;
                o.opponentNames = new[] { "Ava", "Bo", "Cy", "Dee", "Eli", "Fay" };
                o.opponentSkins = new string[6]; // a room's bots take theirs by index; none given: random skins
            });
            Add<BikeRecorder>(New("BikeRecorder"));

            BuildWeapons();
            BuildLivery();
            BuildGarageBike(bike);
            BuildRace();
            BuildBikeRigs(bike);
            BuildModeStates();
            BuildHUD(bike);
        }

        /// <summary>
        /// A bike: the engine with the parts its code reads, its gear box and its engine sound. The
        /// bike's own object is what moves (the mover's root and the engine's motoRoot, with the
        /// rigidbody and the collider); its first child is the banking moto.
        /// </summary>
        private static GameObject Bike(string name, BikeEngine.BikeType type)
        {
            GameObject bike = New(name);
            Transform motoRoot = bike.transform;
            Transform moto = New("Moto", motoRoot).transform;
            Transform model = New("Model", moto).transform;
            Transform model3D = New("Model3D", moto).transform;
            Transform tracking = New("TrackingReference", motoRoot).transform;
            Transform head = New("IdealHeadPosition", tracking).transform;

            // the engine sound the bike spawns from its template
            GameObject sound = New("EngineSound", bike.transform);
            Add<EngineSoundSpawner>(sound, s => s.templates = new[] { EngineSoundTemplate() });

            Add<Rigidbody>(motoRoot.gameObject, r => r.isKinematic = true);
            CapsuleCollider capsule = Add<CapsuleCollider>(motoRoot.gameObject);

            // off until the engine starts (BikeEngine turns it on, and its sound with it)
            Gears gearBox = Add<Gears>(bike, g =>
            {
                g.gearSettings = Load<GearSettingsData>("Settings/GearSettings");
                g.enabled = false;
            });
            Add<BikeMoverController>(bike, m =>
            {
                m.root = motoRoot;
                m.capsule = capsule;
                m.floor = (1 << LayerMask.NameToLayer("Track")) | (1 << LayerMask.NameToLayer("TrackBorder"));
                m.borderLayer = LayerMask.NameToLayer("TrackBorder");
                Set(m, "_gears", gearBox);
            });
            // the start line's calibration (on while the rider waits there): the box the rider grabs to place the view
            GameObject box = New("CalibrationBox", bike.transform, false);
            Add<Calibration>(bike, c =>
            {
                c.calibrationBox = box;
                c.grabber = Add<VRGrabWorld>(box);
                c.enabled = false;
            });
            // the energy: below half, the engine's power falls with it (to half, when empty)
            Add<BikePickupController>(bike, p =>
            {
                p.lowEnergyEngineDamage = AnimationCurve.Linear(0f, 0.5f, 0.5f, 1f);
                p.pickupTypeData = PickupTypes("Settings/PickupsWeapon");
                p.smokeEffect = EngineHost.Asset(() => New("Smoke"));
            });
            Add<BikeFloorCollision>(bike);
            Add<BikeFx>(bike, f =>
            {
                f.engineSound = Add<FMODUnity.StudioEventEmitter>(New("OpponentEngine", bike.transform));
                f.effects = new List<BikeFx.Fx>();
            });
            Add<BikeEngine>(bike, b =>
            {
                b.currentType = type;
                b.motoRoot = motoRoot;
                b.moto = moto;
                b.model = model;
                b.trackingReference = tracking;
                b.idealHeadPosition = head;
            });
            // the player's own bike is not faded by the camera's distance
            Add<BikeFade>(bike, f =>
            {
                f.model3D = model3D;
                f.useFade = type != BikeEngine.BikeType.Player;
            });
            // an opponent's name tag, with its energy, shown while the rider names option is on
            if (type != BikeEngine.BikeType.Player)
            {
                GameObject tag = NewUI("PilotName", bike.transform);
                Add<Canvas>(tag, c => c.renderMode = RenderMode.WorldSpace);
                Add<PilotName>(tag, p =>
                {
                    p.label = Add<TMPro.TextMeshProUGUI>(NewUI("Name", tag.transform));
                    p.energy = Add<DashBoardEnergyTimeBar>(NewUI("Energy", tag.transform), e => e.energyBar = Add<Image>(e.gameObject));
                });
            }
            return bike;
        }

        /// <summary>
        /// What the display options show and hide in a race: the dashboard follows the HUD option
        /// (HeadHUD) and shows the frame rate (FPSCounter) and the speed's unit (KmhMph); the
        /// minimap's HUD, on from the start line to the end of the race (MiniMapHUD: the energy,
        /// mine attack's HUD, the training's assistance and the track's minimap, MiniMap); the
        /// player's helmet, with the weapon's HUD, the shield and the fade (HUDObjects, HUDFader).
        /// </summary>
        private static void BuildHUD(GameObject bike)
        {
            Transform anchor = Object.FindObjectOfType<InGamePauseController>().uiAnchor;
            Transform dashboard = anchor.Find("Dashboard");
            Add<HeadHUD>(dashboard.gameObject);
            Add<FPSCounter>(Add<Text>(NewUI("FPS", dashboard)).gameObject, f => f.checkForLocalSettings = true);
            Add<Meltetor.KmhMph>(NewUI("Unit", dashboard), k => k.label = Add<TMPro.TextMeshProUGUI>(k.gameObject));

            GameObject hud = NewUI("MiniMapHUD", anchor);
            Add<Canvas>(hud);
            GameObject map = NewUI("MiniMap", hud.transform);
            map.transform.localScale = 0.001f * Vector3.one; // the track's 300 m, 30 cm
            Add<MiniMap>(map, m =>
            {
                m.trackMaterial = new Material(Shader.Find("Unlit/Color"));
                m.center = map.transform;
                m.playerSpot = New("Player", map.transform).transform;
                m.opponentSpot = New("Opponent", map.transform).transform;
            });
            Add<MiniMapHUD>(hud, h =>
            {
                h.energyContainer = dashboard.Find("Energy");
                h.mineAttackHud = anchor.Find("MineAttack/HUD").gameObject;
                h.trainingMessage = Add<Text>(NewUI("Training", hud.transform));
            });

            GameObject helmet = New("HUD", bike.GetComponent<BikeEngine>().idealHeadPosition);
            GameObject canvas = NewUI("Canvas", helmet.transform);
            Add<Canvas>(canvas);
            Add<HUDObjects>(helmet, h =>
            {
                h.shield = New("Shield", helmet.transform);
                h.canvas = canvas;
                h.helmet = New("Helmet", helmet.transform);
                h.hudWeaponIcon = Add<Image>(NewUI("Weapon", canvas.transform));
                h.hudAmmoCounter = Add<Text>(NewUI("Ammo", canvas.transform));
                h.hudLaserTarget = NewUI("LaserTarget", canvas.transform);
            });
            GameObject fader = New("Fader", helmet.transform);
            Add<MeshRenderer>(fader, r => r.sharedMaterial = new Material(Shader.Find("Unlit/Color")));
            Add<HUDFader>(fader, f => f.fade = AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        /// <summary>The engine sound (a prefab): FMOD emitters for the engine, the borders and the curbs.</summary>
        private static EngineSoundController EngineSoundTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("EngineSoundTemplate");
                FMODUnity.StudioEventEmitter engine = Emitter("Engine", go.transform, "event:/Bike/Engine", false);
                FMODUnity.StudioEventEmitter border = Emitter("Border", go.transform, "event:/Bike/Border", true);
                FMODUnity.StudioEventEmitter curb = Emitter("Curb", go.transform, "event:/Bike/Curb", true);
                return Add<EngineSoundController>(go, c =>
                {
                    c.engine = engine;
                    c.border = border;
                    c.curb = curb;
                    c.gearsSource = go.transform;
                    c.announceSource = go.transform;
                }).gameObject;
            }).GetComponent<EngineSoundController>();
        }

        /// <summary>The weapons' manager: one template per weapon, pooled at start.</summary>
        private static void BuildWeapons()
        {
            GameObject weapons = New("PickupManager");
            Add<Photon.Pun.PhotonView>(weapons); // the weapons' and energies' messages to a room
            Add<PickupManager>(weapons, p =>
            {
                // mine attack's gates and walls are passed while the machine gun is held
                p.nonExclusivePickups = new List<Pickup> { Pickup.AutoTurbo, Pickup.Gate, Pickup.Wall };
                // a room's bots are riders as the room's players are
                p.playerObserverTemplate = Object.FindObjectOfType<PhotonLauncher>().template.GetComponent<PlayerObserver>();
                p.explosionData = ScriptableObject.CreateInstance<ExplosionData>();
                p.mine = Solid<Mine>("Mine");
                p.neonCoin = Solid<NeonCoin>("NeonCoin");
                p.missile = Prefab<Missile>("Missile");
                p.laser = Prefab<Laser>("Laser");
                // its bullets fly at 400 km/h beyond the bike's speed and hit what is on the
                // default layer (bikes, mines) and the track's borders
                p.machineGun = EngineHost.Asset(() => Add<MachineGun>(New("MachineGun"), m =>
                {
                    m.speed = 400f;
                    m.collisionMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("TrackBorder");
                }).gameObject).GetComponent<MachineGun>();
                p.homingMissile = Prefab<HomingMissile>("HomingMissile");
                p.homingMissileTarget = EngineHost.Asset(() =>
                {
                    GameObject go = New("HomingMissileLock");
                    Add<HomingMissileLock>(go, l =>
                    {
                        l.canvasTryLock = Add<TargetHUDController>(Add<Canvas>(New("TryLock", go.transform)).gameObject);
                        l.canvasLocked = Add<TargetHUDController>(Add<Canvas>(New("Locked", go.transform)).gameObject);
                        l.lockingFill = Add<UnityEngine.UI.Image>(New("Fill", go.transform));
                    });
                    return go;
                }).GetComponent<HomingMissileLock>();
                p.emp = Prefab<EMP>("EMP");
                p.killerDrone = Prefab<KillerDrone>("KillerDrone");
            });
        }

        /// <summary>The livery system: models, decals and the player's liveries.</summary>
        private static void BuildLivery()
        {
            DecalLibraryList decals = Load<DecalLibraryList>("Settings/DecalLibrary");
            Add<DecalManager>(New("DecalManager"), m => m.library = decals);
            Add<DecalRendering>(New("DecalRendering"));
            Add<LiveryService>(New("LiveryService"));
        }

        /// <summary>The bike, suit and helmet models: blank placeholders; the rider has the bone the helmet goes on.</summary>
        private static DecalModels BikeModels()
        {
            DecalModels models = Load<DecalModels>("Settings/BikeModels");
            models.liveryLibrary = Load<LiveryLibrary>("Settings/LiveryLibrary");
            foreach (DecalModels.ItemModelType type in models.modelList)
            {
                foreach (DecalModels.ItemModel item in type.list)
                {
                    string name = type.type + " " + item.variation;
                    item.decalModel = Prefab<DecalModelRoot>(name + " livery model");
                    item.inGameModel = EngineHost.Asset(() =>
                    {
                        GameObject go = New(name);
                        if (type.type == DecalModels.Type.Suit)
                        {
                            New("Helmet", go.transform);
                        }
                        return go;
                    });
                }
            }
            return models;
        }

        /// <summary>A prefab of a thing the bikes hit: the component, a trigger sphere and a renderer.</summary>
        private static T Solid<T>(string name) where T : Component
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New(name);
                Add<SphereCollider>(go, c => Set(c, "m_IsTrigger", true));
                // the hangar's cubemap reads each visible renderer's material
                Add<MeshRenderer>(go, r => r.sharedMaterial = new Material(Shader.Find("Unlit/Color")));
                return Add<T>(go).gameObject;
            }).GetComponent<T>();
        }

        /// <summary>A prefab holding one component and nothing else.</summary>
        private static T Prefab<T>(string name) where T : Component
        {
            return EngineHost.Asset(() => Add<T>(New(name)).gameObject).GetComponent<T>();
        }
    }
}
