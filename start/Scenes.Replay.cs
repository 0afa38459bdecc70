using System.Collections.Generic;
using Cinemachine;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// Replays: the race's replay manager (MainBike scene) with its aspect ratios and template bike,
    /// the track's trackside cameras, the replay after a race (ui state podium.replay): the replay
    /// shown by DisplayReplay through the replay cameras (CineMachineReplayManager and its stick,
    /// pan-orbit and TV cameras), its overlay (the time and mini map, the riders), its timeline with
    /// the speeds and the save of DirectorConsoleController; and director mode (ui states director
    /// and dirloading), which films a saved replay. Photo mode is in Scenes.Photo.cs.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The replay manager's settings: the bike replays are ridden on, the aspect ratios, and the film kept in a saved replay loaded back with it.</summary>
        private static void ReplaySetup(RaceReplayManager m, BikeEngine template)
        {
            m.replayTemplate = template;
            Set(m, "_aspects", Load<AspectRatios>("Settings/AspectRatios"));
            Set(m, "loadFilm", true);
        }

        /// <summary>The track's trackside cameras (off until a replay shows them), each covering a quarter of the ring.</summary>
        private static void BuildTrackViews(Transform track)
        {
            GameObject views = New("ReplayViews", track, false);
            Add<CineMachineReplayViews>(views);
            for (int i = 0; i < 4; i++)
            {
                CinemachineVirtualCamera cam = VirtualCamera("TrackCam" + (i + 1), views.transform, null, New("Target", views.transform).transform);
                cam.AddCinemachineComponent<CinemachineComposer>();
                cam.transform.position = RingPoint(30 * i + 15, 30f) + 6f * Vector3.up;
                Add<CineMachineSceneView>(cam.gameObject, v =>
                {
                    v.rangeStart = 30 * i;
                    v.rangeEnd = 30 * (i + 1);
                });
            }
        }

        /// <summary>
        /// The replay after a race, shown in the podium's replay step and kept alive in photo mode:
        /// the replay's display with its overlay, and in the replay step the timeline (time, play and
        /// pause, speeds) with the save and photo mode buttons.
        /// </summary>
        private static void BuildReplayPages(Transform states, UICoreController core)
        {
            GameObject page = Page("Replay", states, "replay,photomode", StateSearchPattern.OnlyThisState);
            page.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            Add<ResultsState>(page, r => r.keepReplayAliveNextStateList = "photomode");
            ReplayDisplay(page.transform, ReplayCameras(false));

            GameObject console = NewUI("Console", page.transform);
            Add<StateActivated>(console, s => s.statePattern = new ListeningToStates { states = "replay", searchPattern = StateSearchPattern.OnlyThisState });
            Timeline(console.transform);
            Transform markers = NewUI("Markers", console.transform).transform;
            DirectorConsoleController director = Add<DirectorConsoleController>(console, d =>
            {
                d.timeline = console;
                d.eventMarkerTemplate = Add<Image>(NewUI("Marker", markers));
            });
            director.saveReplayButton = MenuButton(console.transform, "Save", director, "SaveReplay").gameObject;
            UIStateController photo = Add<UIStateController>(NewUI("PhotoMode", console.transform), s => s.stateToPush = "photomode");
            MenuButton(photo.transform, "Photo", photo, "PushState");

            BuildDirectorPages(states, core);
            BuildPhotoMode(states);
        }

        /// <summary>
        /// Director mode: the saved replays (ui state director), newest first, each to select or
        /// delete, and the load button; once one is loaded its race's track loads (dirloading), then
        /// the director's panel plays it.
        /// </summary>
        private static void BuildDirectorPages(Transform states, UICoreController core)
        {
            GameObject list = Page("ReplayList", states, "director", StateSearchPattern.OnlyThisState);
            GameObject replays = NewUI("Replays", list.transform);
            Add<ToggleGroup>(replays);
            DirectorLoadReplayList loader = Add<DirectorLoadReplayList>(list, l =>
            {
                Set(l, "_template", ReplayItemTemplate());
                Set(l, "_listContainer", replays.transform);
            });
            Set(loader, "_loadButton", MenuButton(list.transform, "Load", loader, "Load").gameObject);
            BackButton(list.transform, core, "BackButton");

            GameObject loading = New("DirectorLoading", states);
            Add<StateActivated>(loading, s => s.statePattern = new ListeningToStates { states = "dirloading", searchPattern = StateSearchPattern.OnlyThisState });
            Add<ResultsState>(loading, r => r.keepReplayAliveNextStateList = "");
            GameObject panel = NewUI("Director", loading.transform);
            Add<Canvas>(panel, c => c.renderMode = RenderMode.WorldSpace);
            Add<GraphicRaycaster>(panel);
            BackButton(panel.transform, core, "BackButton");
            Add<ReplayPanelController>(panel, p =>
            {
                p.container = panel.transform;
                p.directorController = DirectorTemplate();
            });
            Add<VRacer.GameLogic.DirectorLoadingState>(loading, d =>
            {
                d.director = panel;
                d.uiStatesToLeaveBeforeLoading = new List<string>();
                d.uiStateToPush = "";
            });
        }

        /// <summary>A saved replay of the list (a prefab): its name, the toggle that selects it and its delete button.</summary>
        private static DirectorReplayItem ReplayItemTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Replay", null);
                DirectorReplayItem item = Add<DirectorReplayItem>(go, i =>
                {
                    Set(i, "_label", Text("Name", go.transform));
                    Set(i, "toggle", Add<Toggle>(go));
                });
                Set(item, "deleteButton", MenuButton(go.transform, "Delete", item, "Delete").gameObject);
                return go;
            }).GetComponent<DirectorReplayItem>();
        }

        /// <summary>
        /// The director's panel (a prefab, made each time it shows): the replay's display through
        /// the free camera of the film, the timeline, the film's shots and keyframes with their
        /// editing buttons (keys, shots, undo, redo, save) and the selected shot's camera.
        /// </summary>
        private static GameObject DirectorTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("DirectorConsole", null);
                Add<DirectorController>(go);
                ReplayDisplay(go.transform, ReplayCameras(true));
                DirectorTimelineController timeline = Timeline(go.transform);
                Set(timeline, "_playOnEnable", true);

                GameObject film = NewUI("Film", go.transform);
                FilmViewController view = Add<FilmViewController>(film);
                MenuButton(film.transform, "Previous", view, "Previous");
                MenuButton(film.transform, "Next", view, "Next");
                Set(view, "_addKeyFrameButton", MenuButton(film.transform, "AddKey", view, "AddKey").GetComponent<Image>());
                Set(view, "_removeKeyButton", Add<UIEvents>(MenuButton(film.transform, "RemoveKey", view, "RemoveSelected").gameObject));
                Set(view, "_addShotButton", Add<UIEvents>(MenuButton(film.transform, "AddShot", view, "AddShot").gameObject));
                Set(view, "_removeShotButton", Add<UIEvents>(MenuButton(film.transform, "RemoveShot", view, "RemoveShot").gameObject));
                Set(view, "_undoButton", Add<UIEvents>(MenuButton(film.transform, "Undo", view, "Undo").gameObject));
                Set(view, "_redoButton", Add<UIEvents>(MenuButton(film.transform, "Redo", view, "Redo").gameObject));
                MenuButton(film.transform, "SaveFilm", view, "Save");
                Set(view, "_shotsContainer", NewUI("Shots", film.transform).GetComponent<RectTransform>());
                Set(view, "_shotTemplate", FilmMark("Shot"));
                Set(view, "_keyFrameTemplate", FilmMark("Key"));
                Set(view, "_timeSlider", Add<Slider>(NewUI("TimeScale", film.transform), t => t.maxValue = 100f));
                Set(view, "_shake", ComboSlider(film.transform, "Shake"));
                view.noiseProfiles = NoiseProfiles();
                Set(view, "_shotViewController", ShotView(go.transform, timeline, view));
                return go;
            });
        }

        /// <summary>A shot or a keyframe drawn on the film's strip (a prefab): a mark with its name.</summary>
        private static RectTransform FilmMark(string name)
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI(name, null);
                Add<Image>(go);
                Text("Label", go.transform, name);
                return go;
            }).GetComponent<RectTransform>();
        }

        /// <summary>The selected shot's camera: its type (follow, track, free) and target, shown, and changed between Modify and Apply (or Cancel).</summary>
        private static ShotViewController ShotView(Transform parent, DirectorTimelineController timeline, FilmViewController film)
        {
            GameObject go = NewUI("Shot", parent);
            GameObject main = NewUI("Main", go.transform);
            GameObject edit = NewUI("Edit", go.transform);
            ShotViewController shot = Add<ShotViewController>(go, s =>
            {
                Set(s, "_mainContainer", main);
                Set(s, "_editContainer", edit);
                Set(s, "_cameraTypeLabel", Text("Camera", main.transform));
                Set(s, "_targetLabel", Text("TargetTitle", main.transform, "Target"));
                Set(s, "_actualTargetLabel", Text("Target", main.transform));
                Set(s, "_cameraType", ComboSlider(edit.transform, "CameraType"));
                Set(s, "_targetTemplate", ComboSlider(edit.transform, "Rider"));
                Set(s, "_timeline", timeline);
                Set(s, "_filmViewController", film);
            });
            MenuButton(main.transform, "Modify", shot, "Modify");
            MenuButton(edit.transform, "Apply", shot, "QuitModify", true);
            MenuButton(edit.transform, "Cancel", shot, "QuitModify", false);
            return shot;
        }

        /// <summary>The camera shakes a shot may have (blank profiles: the stand-in adds no shake); the first is none.</summary>
        private static NoiseSettings[] NoiseProfiles()
        {
            NoiseSettings[] noise = { ScriptableObject.CreateInstance<NoiseSettings>(), ScriptableObject.CreateInstance<NoiseSettings>() };
            noise[0].name = "none";
            noise[1].name = "handheld";
            return noise;
        }


        /// <summary>A replay's display: the image the replay cameras render to, the overlay it adds (time, mini map, riders) and the riders' list holder.</summary>
        private static DisplayReplay ReplayDisplay(Transform parent, IReplayManager cameras)
        {
            GameObject go = NewUI("Display", parent);
            Add<RawImage>(go);
            AspectRatioFitter ratio = Add<AspectRatioFitter>(go);
            return Add<DisplayReplay>(go, d =>
            {
                d.replayManager = cameras;
                d.displayRatio = ratio;
                d.image2D = new RawImage[0];
                d.overlayInformation = ReplayOverlayTemplate();
                d.playerList = EngineHost.Asset(() => NewUI("PlayerList", null)).transform;
            });
        }

        /// <summary>The replay's overlay (a prefab): the mini map with the race time and the riders' spots, the riders' list (a toggle each: the cameras follow the one chosen) with the followed rider's name.</summary>
        private static Transform ReplayOverlayTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("ReplayOverlay", null);
                GameObject map = NewUI("MiniMap", go.transform);
                map.SetActive(false);
                ReplayOverlayMiniMap minimap = Add<ReplayOverlayMiniMap>(map, m =>
                {
                    m.minimap = Add<RawImage>(NewUI("Map", map.transform));
                    m.minimapMaterial = new Material(Shader.Find("Unlit/Color"));
                    m.spotTemplate = Add<Image>(NewUI("Spot", m.minimap.transform));
                    m.timer = Text("Time", map.transform);
                });
                GameObject riders = NewUI("Riders", go.transform);
                riders.SetActive(false);
                Add<CinemachinePlayerListContainer>(riders);
                ToggleGroup group = Add<ToggleGroup>(riders);
                ReplayOverlayPlayerList list = Add<ReplayOverlayPlayerList>(riders, l =>
                {
                    l.playerTemplate = ReplayRacer(riders.transform);
                    l.playerTemplate.toggle.group = group;
                    l.playerName = Text("Followed", riders.transform);
                });
                GameObject overlayCanvas = NewUI("MainScreen", go.transform);
                overlayCanvas.SetActive(false);
                Add<Canvas>(overlayCanvas);
                Add<ReplayOverlay>(go, o =>
                {
                    o.mainScreenOverlayCanvas = overlayCanvas.GetComponent<Canvas>();
                    o.minimap = minimap;
                    o.playerList = list;
                    o.frame = NewUI("Frame", go.transform).GetComponent<RectTransform>();
                });
                return go;
            }).transform;
        }

        /// <summary>A rider of the replay's list: a toggle with the rider's name.</summary>
        private static CineMachineReplayRacer ReplayRacer(Transform parent)
        {
            GameObject go = NewUI("Rider", parent);
            Add<Image>(go);
            return Add<CineMachineReplayRacer>(go, r =>
            {
                r.toggle = Add<Toggle>(go);
                r.label = Text("Name", go.transform);
            });
        }

        /// <summary>
        /// The replay cameras (a prefab): the view they render (a camera with its Cinemachine
        /// brain), the rigs kept on the followed bike, and the follow cameras the automatic director
        /// cycles through with the track's cameras: one orbiting the bike by the arrow keys, one
        /// panning around it, one by the track. With a film, the film's free camera (BikeRigFreeCam:
        /// its keyframed view along the track, moved by the sticks) is above them all.
        /// </summary>
        private static IReplayManager ReplayCameras(bool film)
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("ReplayCameras");
                Camera view = NewCamera("ReplayView", go.transform);
                Add<CinemachineBrain>(view.gameObject);
                Transform root = New("BikeRootRig", go.transform).transform;
                Transform rig = New("BikeRig", root).transform;
                Transform attachedRoot = New("BikeAttachedRootRig", go.transform).transform;
                Transform attached = New("BikeAttachedRig", attachedRoot).transform;
                CinemachineVirtualCamera stick = VirtualCamera("StickCam", go.transform, null, rig);
                stick.AddCinemachineComponent<CinemachineTransposer>();
                stick.AddCinemachineComponent<CinemachineComposer>();
                Add<CineMachineOrbitWithStick>(stick.gameObject);
                CinemachineVirtualCamera orbit = VirtualCamera("OrbitCam", go.transform, root, rig);
                orbit.AddCinemachineComponent<CinemachineTransposer>();
                orbit.AddCinemachineComponent<CinemachineComposer>();
                Add<CineMachinePanOrbit>(orbit.gameObject);
                CinemachineVirtualCamera tv = VirtualCamera("TVCam", go.transform, null, rig);
                tv.AddCinemachineComponent<CinemachineComposer>();
                Add<CineMachineTVCam>(tv.gameObject, t =>
                {
                    t.distance = 4;
                    t.verticalOffset = 2f;
                });
                CineMachineReplayManager manager = Add<CineMachineReplayManager>(go, m =>
                {
                    m.renderView = view;
                    m.bikeRootRig = root;
                    m.bikeRig = rig;
                    m.bikeAttachedRootRig = attachedRoot;
                    m.bikeAttachedRig = attached;
                    m.virtualViews = new[] { stick, orbit, tv };
                    m.startLineViews = new List<CineMachineSceneView>();
                    m.raceTrackViews = new List<CineMachineSceneView>();
                });
                if (film)
                {
                    CinemachineVirtualCamera free = VirtualCamera("FreeCam", go.transform, null, null);
                    free.Priority = 20;
                    free.AddCinemachineComponent<CinemachineTransposer>().m_FollowOffset = Vector3.zero;
                    free.AddCinemachineComponent<CinemachineComposer>();
                    free.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                    Add<CinemachineFollowZoom>(free.gameObject);
                    ViewInfo start = new ViewInfo { py = 1.5f, pz = -8f, fov = 40f, hFraming = 0.5f, vFraming = 0.5f, time = 1f };
                    Add<BikeRigFreeCam>(New("FreeCamRig", go.transform), f =>
                    {
                        f.cam = free;
                        f.attached = attachedRoot;
                        f.target = rig;
                        f.machineReplayManager = manager;
                        f.noiseProfiles = NoiseProfiles();
                        Set(f, "_viewInfo", start);
                        Set(f, "_defaultViewInfo", start);
                    });
                }
                return go;
            }).GetComponent<IReplayManager>();
        }

        /// <summary>A Cinemachine virtual camera with its targets.</summary>
        private static CinemachineVirtualCamera VirtualCamera(string name, Transform parent, Transform follow, Transform lookAt)
        {
            return Add<CinemachineVirtualCamera>(New(name, parent), v =>
            {
                v.Follow = follow;
                v.LookAt = lookAt;
            });
        }

        /// <summary>The replay's timeline: the race time, the progress bar, play and pause, and the speeds (0, 0.1, 0.5, 1, 2).</summary>
        private static DirectorTimelineController Timeline(Transform parent)
        {
            GameObject go = NewUI("Timeline", parent);
            DirectorTimelineController timeline = Add<DirectorTimelineController>(go, t =>
            {
                t.timer = Text("Time", go.transform);
                t.progressSlider = Add<Slider>(NewUI("Progress", go.transform));
                t.replaySpeed = ComboSlider(go.transform, "Speed");
            });
            timeline.playButton = MenuButton(go.transform, "Play", timeline, "TogglePause").GetComponent<Image>();
            return timeline;
        }
    }
}
