using System.Collections.Generic;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The race: the "game" state machine's states (loading, start line, countdown, racing, end of
    /// race, abort, exit) with the pause controller that follows the bike and holds the in-race
    /// windows, and the menu pages that start a race (quick race, time trial).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The race's managers, in the boot scene: lap times, the leaderboards (local files; the
        /// node server's boards for the online types), the input's buttons (InputProxy), the
        /// custom tracks the track loader clears, and the popups.
        /// </summary>
        private static void BuildRaceManagers()
        {
            Add<TimeManager>(New("TimeManager"));
            Add<AnalyticsManager>(New("AnalyticsManager"));
            GameObject leaderboards = New("LeaderBoardService");
            Add<LeaderBoardService>(leaderboards, l =>
            {
                l.timeTrialLocalLeaderboard = Add<VRacer.Leaderboard.LocalLeaderBoardManager>(New("TimeTrialLocal", leaderboards.transform));
                l.weeklyChallengeLocalLeaderboard = Add<VRacer.Leaderboard.LocalLeaderBoardManager>(New("WeeklyLocal", leaderboards.transform));
                l.neonLocalLeaderboard = Add<VRacer.Leaderboard.LocalLeaderBoardPointManager>(New("NeonLocal", leaderboards.transform));
                l.gstimeTrialLeaderboard = Add<VRacer.Leaderboard.NodeServerLeaderBoardManager>(New("TimeTrialOnline", leaderboards.transform));
                l.gsweeklyChallengeLeaderboard = Add<VRacer.Leaderboard.NodeServerLeaderBoardManager>(New("WeeklyOnline", leaderboards.transform));
                l.gsNeonLeaderboard = Add<VRacer.Leaderboard.NodeServerLeaderBoardManager>(New("NeonOnline", leaderboards.transform));
            });
            Add<VRacer.Leaderboard.QuickRaceLeaderBoardManager>(leaderboards);
            Add<InputProxy>(New("InputProxy"));
            Add<CustomTrackManager>(New("CustomTrackManager"), CustomTrackData);
            Add<LobbyManager>(New("LobbyManager"), l =>
            {
                l.popupTemplate = PopupTemplate();
                l.tooltipTemplate = TooltipTemplate();
            });
        }

        /// <summary>A pickup of the track (a prefab): its glow, its sphere, its trigger box and its types' data.</summary>
        private static GameObject PickupPrefab(string name, PickupTypeData types, Pickup type)
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New(name + "Pickup");
                Add<MeshFilter>(go);
                Add<MeshRenderer>(go);
                Add<BoxCollider>(go, c =>
                {
                    c.size = new Vector3(2f, 2f, 2f);
                    Set(c, "m_IsTrigger", true);
                });
                Add<MeshRenderer>(New("Sphere", go.transform));
                Add<PickupController>(go, p =>
                {
                    p.pickupTypeData = types;
                    Set(p, "type", type);
                    p.triangleGlow = new List<Vector3> { new Vector3(-1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(1f, 0f, 0f) };
                });
                return go;
            });
        }

        /// <summary>The pickups' types (Settings/Pickups*.json), with their blank materials.</summary>
        private static PickupTypeData PickupTypes(string path)
        {
            PickupTypeData types = Load<PickupTypeData>(path);
            types.deactivatedMaterial = new Material(Shader.Find("Unlit/Color"));
            types.glowMaterial = new Material(Shader.Find("Unlit/Color"));
            types.iconMaterial = new Material(Shader.Find("Unlit/Texture"));
            foreach (PickupController.Category category in types.categories)
            {
                category.material = new Material(Shader.Find("Unlit/Color"));
            }
            return types;
        }

        /// <summary>A popup (a prefab): its title, its text, and the ok and cancel buttons, each with its label (the table's ok and cancel).</summary>
        private static UIPopupController PopupTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Popup", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                return Add<UIPopupController>(go, p =>
                {
                    p.title = PopupText(go.transform, "Title");
                    p.content = PopupText(go.transform, "Text");
                    p.okButton = PopupButton(go.transform, "OK");
                    p.cancelButton = PopupButton(go.transform, "Cancel");
                }).gameObject;
            }).GetComponent<UIPopupController>();
        }

        private static LocalizedText PopupText(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            Add<TextMeshProUGUI>(go);
            return Add<LocalizedText>(go);
        }

        private static Button PopupButton(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            Add<Image>(go);
            PopupText(go.transform, "Label").key = name.ToLowerInvariant();
            return Add<Button>(go);
        }

        /// <summary>The game states, beside the main bike.</summary>
        private static void BuildRace()
        {
            InGamePauseController pause = BuildPause();

            GameObject states = New("GameStates");
            Add<StateListenerActivator>(states, a => a.stateMachine = "game");
            Add<LoadingState>(GameState("loading", states.transform), s => s.uiStatesToLeaveBeforeLoading = new List<string> { "edittrack" });
            Add<StartLineState>(GameState("startline", states.transform), s =>
            {
                s.motoFollower = pause;
                s.startLineUi = StartLineWindow();
            });
            Add<StartRaceState>(GameState("startrace", states.transform), s => s.countdownObjects = CountDownTemplate());
            Add<RaceState>(GameState("racing", states.transform));
            Add<EndOfRaceState>(GameState("endofrace", states.transform), s => s.victoryFireworks = EngineHost.Asset(() =>
            {
                GameObject go = New("VictoryFireworks");
                Add<VictoryFireworks>(go, f =>
                {
                    f.globalFireworks = EngineHost.Asset(() => Add<ParticleSystem>(New("Fireworks")).gameObject);
                    f.sideFireworks = EngineHost.Asset(() => New("SideFireworks"));
                    f.swoosh = ScriptableObject.CreateInstance<SimpleAudioEvent>();
                    f.pow = ScriptableObject.CreateInstance<SimpleAudioEvent>();
                });
                return go;
            }).GetComponent<VictoryFireworks>());
            Add<AbortRaceState>(GameState("abortrace", states.transform));
            Add<ExitGameState>(GameState("exit", states.transform));
            BuildMultiplayerRace(states.transform, pause);
        }

        /// <summary>The start line's window (a prefab): the start button pushes the countdown (the game state startrace).</summary>
        private static Transform StartLineWindow()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("StartLine", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                UIStateController state = Add<UIStateController>(go, s =>
                {
                    s.stateMachine = "game";
                    s.stateToPush = "startrace";
                });
                MenuButton(go.transform, "Start", state, "PushState");
                return go;
            }).transform;
        }

        /// <summary>The countdown at the start line (a prefab): three lights, the finish banner and the start light.</summary>
        private static CountDown CountDownTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("CountDown");
                Material dissolve = new Material(Shader.Find("Unlit/Color"));
                return Add<CountDown>(go, c =>
                {
                    c.startItems = new MeshRenderer[3];
                    for (int i = 0; i < 3; i++)
                    {
                        c.startItems[i] = Add<MeshRenderer>(New("Light" + (3 - i), go.transform), r => r.sharedMaterial = dissolve);
                    }
                    c.finish = Add<MeshRenderer>(New("Finish", go.transform), r => r.sharedMaterial = dissolve);
                    c.startLight = Add<Light>(New("StartLight", go.transform));
                    c.speed = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                    c.translationTime = 0.5f;
                    c.haptics = new[] { Meltetor.VR.Haptics.Event.game_start, Meltetor.VR.Haptics.Event.game_start, Meltetor.VR.Haptics.Event.game_start };
                }).gameObject;
            }).GetComponent<CountDown>();
        }

        private static GameObject GameState(string id, Transform parent)
        {
            GameObject go = New(id, parent);
            Add<StateActivated>(go, s =>
            {
                s.stateMachine = "game";
                s.statePattern = new ListeningToStates { states = id, searchPattern = StateSearchPattern.OnlyThisState };
            });
            return go;
        }

        /// <summary>The pause controller: it follows the bike, holds the in-race windows and the pause window (resume, restart, quit to menu).</summary>
        private static InGamePauseController BuildPause()
        {
            GameObject go = New("MotoFollower");
            Transform anchor = New("UIAnchor", go.transform).transform;
            GameObject window = NewUI("PauseWindow", anchor);
            Add<Canvas>(window);
            Add<GraphicRaycaster>(window);
            InGamePauseWindow pauseWindow = Add<InGamePauseWindow>(window, w =>
            {
                w.buttonsToHideInMulti = new GameObject[0];
                w.photoPreview = PhotoCameraTemplate().transform;
            });
            MenuButton(window.transform, "Resume", pauseWindow, "Resume");
            MenuButton(window.transform, "Restart", pauseWindow, "Abort", true);
            MenuButton(window.transform, "Quit", pauseWindow, "Abort", false);
            MenuButton(window.transform, "Photo", pauseWindow, "Photo");
            // the in-race windows follow the game states
            Add<StateListenerActivator>(go, a => a.stateMachine = "game");
            BuildDashboard(anchor);
            return Add<InGamePauseController>(go, p =>
            {
                p.uiAnchor = anchor;
                p.pauseWindow = window;
            });
        }

        /// <summary>
        /// The pages that start a race, and the results: the quick race's modes
        /// (Settings/QuickRaceMenu.json: combat, eliminator, free ride, neon) and time trial lead to
        /// the race setup (the track list of UITrackSelector on the menu panel's tabs and list, the
        /// mode's options of OptionsGameModeController, the play button: UICoreController.TryPlay);
        /// after a race, the podium.
        /// </summary>
        private static void BuildRacePages(Transform states, UICoreController core)
        {
            GameObject modes = New("QuickRaceModes", states);
            Add<StateActivated>(modes, s => s.statePattern = new ListeningToStates { states = "quickrace", searchPattern = StateSearchPattern.OnlyThisState });
            Add<UINavController>(modes, n => n.buttons = JsonUtility.FromJson<MainMenuSettings>(Load<TextAsset>("Settings/QuickRaceMenu").text).buttons);
            // back to the page above (an open store is closed first)
            GameObject back = Page("Back", states, "quickrace,timetrial", StateSearchPattern.StateAndChildren);
            BackButton(back.transform, core, "BackButton");

            GameObject page = Page("RaceSetup", states, RaceSetupStates, StateSearchPattern.OnlyThisState);
            Add<GameTypeState>(page, s => s.mapping = new[]
            {
                new GameTypeState.StateToGameType { state = "combat", type = GameType.QuickRace },
                new GameTypeState.StateToGameType { state = "eliminator", type = GameType.QuickRace },
                new GameTypeState.StateToGameType { state = "freeride", type = GameType.QuickRace },
                new GameTypeState.StateToGameType { state = "neon", type = GameType.QuickRace },
                new GameTypeState.StateToGameType { state = "timetrial", type = GameType.QuickRace }
            });
            Add<GameModeState>(page, s => s.mapping = new[]
            {
                new GameModeState.StateToGameMode { state = "combat", mode = GameMode.Combat },
                new GameModeState.StateToGameMode { state = "eliminator", mode = GameMode.Eliminator },
                new GameModeState.StateToGameMode { state = "freeride", mode = GameMode.FreeForAll },
                new GameModeState.StateToGameMode { state = "neon", mode = GameMode.MineAttack },
                new GameModeState.StateToGameMode { state = "timetrial", mode = GameMode.TimeTrial }
            });
            Button play = MenuButton(page.transform, "Play", core, "TryPlay");
            Add<UITrackSelector>(page, s =>
            {
                s.trackToggle = TrackToggleTemplate();
                s.playButton = play.gameObject;
                s.medalCounter = MedalCounter(page.transform);
            });
            BuildGameModeOptions(page.transform);
            BuildPodium(states);

            GameObject backToMenu = New("BackToMenu", states);
            Add<StateActivated>(backToMenu, s => s.statePattern = new ListeningToStates { states = "backtomenu", searchPattern = StateSearchPattern.OnlyThisState });
            Add<BackToMenuState>(backToMenu);
        }

        private const string RaceSetupStates = "combat,eliminator,freeride,neon,timetrial";

        /// <summary>A track of the list (a prefab; under parent, a part of one): a toggle with the track's name, thumbnail, medal and locks.</summary>
        private static UITrackToggle TrackToggleTemplate(Transform parent = null)
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Track", parent);
                Add<Image>(go);
                Add<Toggle>(go);
                Add<RadioToggle>(go);
                GameObject locker = Overlay("Locked", go.transform);
                GameObject iapLock = NewUI("NotBought", go.transform);
                return Add<UITrackToggle>(go, t =>
                {
                    t.label = Add<TextMeshProUGUI>(NewUI("Name", go.transform));
                    Add<LocalizedText>(t.label.gameObject); // the name is written "|" + name, a literal for the table
                    t.img = Add<RawImage>(NewUI("Thumbnail", go.transform));
                    t.medal = Add<Image>(NewUI("Medal", go.transform));
                    t.medals = new Sprite[3];
                    t.locker = locker;
                    Persistent(Add<Button>(locker), t, "OnClickLocked");
                    t.lockerTip = Add<TextMeshProUGUI>(NewUI("Tip", locker.transform));
                    t.iapLock = iapLock;
                    t.iapLockerTip = Add<TextMeshProUGUI>(NewUI("Tip", iapLock.transform));
                }).gameObject;
            }).GetComponent<UITrackToggle>();
        }

        /// <summary>The medals won on the tracks: gold, silver and bronze counts out of the tracks.</summary>
        private static UIGoldMedalCounter MedalCounter(Transform parent)
        {
            GameObject go = NewUI("Medals", parent);
            return Add<UIGoldMedalCounter>(go, m =>
            {
                m.goldLabel = Add<TextMeshProUGUI>(NewUI("Gold", go.transform));
                m.silverLabel = Add<TextMeshProUGUI>(NewUI("Silver", go.transform));
                m.bronzeLabel = Add<TextMeshProUGUI>(NewUI("Bronze", go.transform));
                m.total = Add<TextMeshProUGUI>(NewUI("Total", go.transform));
                m.goldImage = Add<Image>(NewUI("GoldMedal", go.transform));
                m.silverImage = Add<Image>(NewUI("SilverMedal", go.transform));
                m.bronzeImage = Add<Image>(NewUI("BronzeMedal", go.transform));
            });
        }

        /// <summary>
        /// The modes' options, each group shown on the page of its mode: combat's and the
        /// eliminator's (laps, difficulty, engine), the free race's (laps, opponents, difficulty,
        /// weapons, turbo, engine; behind its options button), neon's (difficulty), the time
        /// trial's (ghosts, engine); the weekly challenge's stays hidden here.
        /// </summary>
        private static void BuildGameModeOptions(Transform parent)
        {
            GameObject go = NewUI("Options", parent);
            GameObject combat = ModeGroup("Combat", go.transform, "combat,eliminator");
            GameObject free = ModeGroup("FreeRace", go.transform, "freeride");
            GameObject freeOptions = NewUI("FreeRaceOptions", free.transform);
            GameObject neon = ModeGroup("Neon", go.transform, "neon");
            GameObject timeTrial = ModeGroup("TimeTrial", go.transform, "timetrial");
            GameObject others = NewUI("Others", go.transform);
            others.SetActive(false);
            OptionsGameModeController options = Add<OptionsGameModeController>(go, o =>
            {
                o.freeRideOptions = freeOptions;
                o.freeLapCount = ComboSlider(freeOptions.transform, "Laps");
                o.freeOpponentCount = ComboSlider(freeOptions.transform, "Opponents");
                o.freeDifficulty = ComboSlider(freeOptions.transform, "Difficulty");
                o.freeWeapons = ComboSlider(freeOptions.transform, "Weapons");
                o.freeTurbo = ComboSlider(freeOptions.transform, "Turbo");
                o.freeEngine = ComboSlider(freeOptions.transform, "Engine");
                o.timeTrialGhostCount = ComboSlider(timeTrial.transform, "Ghosts");
                o.timeTrialEngine = ComboSlider(timeTrial.transform, "Engine");
                o.combatLapCount = ComboSlider(combat.transform, "Laps");
                o.combatDifficulty = new[] { ComboSlider(combat.transform, "Difficulty"), ComboSlider(neon.transform, "Difficulty") };
                o.combatEngine = ComboSlider(combat.transform, "Engine");
                o.weeklyGhostCount = ComboSlider(others.transform, "WeeklyGhosts");
                o.trackEditorNeonToggle = Add<Toggle>(NewUI("TrackEditorNeon", go.transform));
            });
            // the best times (the best scores in neon) on the selected track
            GameObject board = ModeGroup("Leaderboard", go.transform, "timetrial,neon");
            Add<UISimpleLeaderboardController>(board, b =>
            {
                b.container = NewUI("Entries", board.transform).transform;
                b.template = LeaderboardEntryTemplate();
            });
            Add<UIQuickRaceLeaderboardConnector>(board);
            MenuButton(free.transform, "RaceOptions", options, "ToggleFreeRideOptions");
        }

        /// <summary>A line of a leaderboard (a prefab): the rank, the rider, the time or score and the gap; hidden until an online board or the XP board gives them, the rider's rank and country flag.</summary>
        private static UILeaderboardItem LeaderboardEntryTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Entry", null);
                Add<Image>(go);
                return Add<UILeaderboardItem>(go, e =>
                {
                    e.rank = Add<TextMeshProUGUI>(NewUI("Rank", go.transform));
                    e.user = Add<TextMeshProUGUI>(NewUI("Rider", go.transform));
                    e.time = Add<TextMeshProUGUI>(NewUI("Time", go.transform));
                    e.deltaTime = Add<TextMeshProUGUI>(NewUI("Gap", go.transform));
                    GameObject rank = NewUI("PlayerRank", go.transform);
                    rank.SetActive(false);
                    TextMeshProUGUI label = Text("Rank", rank.transform);
                    e.playerRank = Add<RankDisplay>(label.gameObject, r => r.label = label);
                    GameObject country = NewUI("Country", go.transform);
                    country.SetActive(false);
                    e.country = Add<RawImage>(NewUI("Flag", country.transform));
                }).gameObject;
            }).GetComponent<UILeaderboardItem>();
        }

        private static GameObject ModeGroup(string name, Transform parent, string state)
        {
            GameObject go = NewUI(name, parent);
            Add<StateActivated>(go, s => s.statePattern = new ListeningToStates { states = state, searchPattern = StateSearchPattern.OnlyThisState });
            return go;
        }

        /// <summary>A setting's slider: its title, its value ("title: value"), marks, and the previous and next buttons.</summary>
        private static ComboSliderController ComboSlider(Transform parent, string title)
        {
            GameObject go = NewUI(title, parent);
            Add<Button>(NewUI("Previous", go.transform));
            Add<Button>(NewUI("Next", go.transform));
            Transform marks = NewUI("Marks", go.transform).transform;
            Add<Image>(NewUI("Mark", marks));
            Add<Image>(NewUI("Mark", marks), i => i.color = Color.yellow);
            return Add<ComboSliderController>(go, c =>
            {
                c.labelTemplate = Add<TextMeshProUGUI>(NewUI("Title", go.transform), t => t.text = title);
                c.valueLabel = Add<TextMeshProUGUI>(NewUI("Value", go.transform), t => t.text = "$: *");
                c.graduation = marks;
            });
        }

        /// <summary>
        /// The in-race HUD, from the countdown to the end of the race: the dashboard's speed, gear,
        /// time, position among the racers, lap, energy and weapon, and the checkpoint splits
        /// against a ghost.
        /// </summary>
        private static void BuildDashboard(Transform parent)
        {
            GameObject go = NewUI("Dashboard", parent);
            Add<StateActivated>(go, s =>
            {
                s.stateMachine = "game";
                s.statePattern = new ListeningToStates { states = "startrace,racing,endofrace", searchPattern = StateSearchPattern.OnlyThisState };
            });
            Add<Canvas>(go);
            Add<DashBoardController>(go);
            DashString(go.transform, "Speed", DashBoardController.DashBoardStringType.Speed, "");
            DashString(go.transform, "Gear", DashBoardController.DashBoardStringType.Gear, "gear *");
            DashString(go.transform, "Time", DashBoardController.DashBoardStringType.Timer, "");
            DashString(go.transform, "Position", DashBoardController.DashBoardStringType.Rank, "position *");
            DashString(go.transform, "Racers", DashBoardController.DashBoardStringType.RacerCount, "of *");
            Add<DashBoardLapCount>(NewUI("Lap", go.transform), l => Add<TextMeshProUGUI>(l.gameObject));
            GameObject energy = NewUI("Energy", go.transform);
            Add<DashBoardEnergyTimeBar>(energy, e =>
            {
                e.energyBar = Add<Image>(energy);
                e.text = Add<TextMeshProUGUI>(NewUI("Percent", energy.transform));
            });
            GameObject weapon = NewUI("Weapon", go.transform);
            Add<RawImage>(weapon);
            Add<DashBoardWeapon>(weapon);
            // the gap to the ghost, shown from the start of the race (the ghost is chosen at the start line)
            GameObject checkpoint = NewUI("Checkpoint", go.transform);
            Add<StateActivated>(checkpoint, s =>
            {
                s.stateMachine = "game";
                s.statePattern = new ListeningToStates { states = "racing", searchPattern = StateSearchPattern.OnlyThisState };
            });
            Add<HUDCheckpoint>(checkpoint, c => c.checkPointTime = Add<Text>(checkpoint));
        }

        private static void DashString(Transform parent, string name, DashBoardController.DashBoardStringType type, string extension)
        {
            GameObject go = NewUI(name, parent);
            Add<TextMeshProUGUI>(go);
            Add<DashBoardString>(go, s =>
            {
                s.type = type;
                s.extension = extension;
            });
        }

        /// <summary>A labelled button calling a method of target when clicked.</summary>
        private static Button MenuButton(Transform parent, string label, Object target, string method)
        {
            Button button = LabelledButton(parent, label);
            EngineHost.AddPersistentListener(button.onClick, target, method);
            return button;
        }

        private static Button MenuButton(Transform parent, string label, Object target, string method, bool argument)
        {
            Button button = LabelledButton(parent, label);
            EngineHost.AddPersistentListener(button.onClick, target, method, argument);
            return button;
        }

        private static Button MenuButton(Transform parent, string label, Object target, string method, int argument)
        {
            Button button = LabelledButton(parent, label);
            EngineHost.AddPersistentListener(button.onClick, target, method, argument);
            return button;
        }

        private static Button LabelledButton(Transform parent, string label)
        {
            GameObject go = NewUI(label, parent);
            Add<Image>(go);
            Button button = Add<Button>(go);
            Add<TextMeshProUGUI>(NewUI("Label", go.transform), t => t.text = label);
            return button;
        }

        /// <summary>Gives a button's label the table's key (in space, when given), so it follows the player's language.</summary>
        private static Button Localized(Button button, string space, string key)
        {
            Add<LocalizedText>(button.transform.GetChild(0).gameObject, t =>
            {
                t.space = space;
                t.key = key;
            });
            return button;
        }

        /// <summary>A page's Back, labelled by the table's key so that it follows the player's language.</summary>
        private static Button BackButton(Transform parent, Object target, string method)
        {
            return Localized(MenuButton(parent, "Back", target, method), "options", "back");
        }
    }
}
