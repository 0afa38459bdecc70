using Livery;
using UnityEngine;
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
            GameObject bike = New("MainBike");
            Transform motoRoot = New("MotoRoot", bike.transform).transform;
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

            Add<Gears>(bike, g => g.gearSettings = Load<GearSettingsData>("Settings/GearSettings"));
            Add<BikeMoverController>(bike, m =>
            {
                m.root = motoRoot;
                m.capsule = capsule;
            });
            Add<BikePickupController>(bike);
            Add<BikeEngine>(bike, b =>
            {
                b.currentType = BikeEngine.BikeType.Player;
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
                f.useFade = false;
            });

            // the race's managers: the opponents (the player among them), replays and their films
            Add<Meltetor.RaceReplayManager>(New("RaceReplayManager"));
            Add<Meltetor.FilmController>(New("FilmController"));
            Add<OpponentManager>(New("OpponentManager"));

            BuildWeapons();
            BuildLivery();
            BuildGarageBike(bike);
        }

        /// <summary>The engine sound (a prefab): FMOD emitters for the engine, the borders and the curbs.</summary>
        private static EngineSoundController EngineSoundTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("EngineSoundTemplate");
                FMODUnity.StudioEventEmitter engine = Add<FMODUnity.StudioEventEmitter>(New("Engine", go.transform));
                FMODUnity.StudioEventEmitter border = Add<FMODUnity.StudioEventEmitter>(New("Border", go.transform));
                FMODUnity.StudioEventEmitter curb = Add<FMODUnity.StudioEventEmitter>(New("Curb", go.transform));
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
            Add<PickupManager>(New("PickupManager"), p =>
            {
                p.explosionData = ScriptableObject.CreateInstance<ExplosionData>();
                p.mine = Prefab<Mine>("Mine");
                p.neonCoin = Prefab<NeonCoin>("NeonCoin");
                p.missile = Prefab<Missile>("Missile");
                p.laser = Prefab<Laser>("Laser");
                p.machineGun = Prefab<MachineGun>("MachineGun");
                p.homingMissile = Prefab<HomingMissile>("HomingMissile");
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

        /// <summary>A prefab holding one component and nothing else.</summary>
        private static T Prefab<T>(string name) where T : Component
        {
            return EngineHost.Asset(() => Add<T>(New(name)).gameObject).GetComponent<T>();
        }
    }
}
