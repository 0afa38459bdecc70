/*
 * Builds the multiplayer side of the boot scene in code. BuildPhoton adds the Photon objects and
 * the two multiplayer state controllers. BuildMultiplayer and BuildRoom each hang a page under the
 * given states transform, bound to a ui state name. BuildMultiplayerRace adds the room's game
 * states, whose start and end windows are made as assets through EngineHost.Asset. Objects whose
 * components need references are kept inactive while those components are added and wired, then
 * switched on, so Unity's Awake and OnEnable on them run with their fields already set.
 */
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// Multiplayer on the in-process Photon stand-in: the boot scene's Photon parts (the launcher's
    /// voice recorder and player view template, the room manager, the player's and the game's
    /// multiplayer state), and the multiplayer page (ui state multiplayer): create a public or
    /// private room (its invite code shown) and join a room by its code; and the room page (ui
    /// state join): the room's players (name, rank, flag), its invite code, settings and track; and
    /// the room's race: its game states beside the single player's ones, each switching itself
    /// off in the other game type, with the start line's ready window and the end's arrivals.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildPhoton()
        {
            GameObject voice = New("VoiceRecorder");
            voice.SetActive(false);
            // The launcher gets the inactive voice recorder and a player view template: an asset
            // object holding a PlayerObserver and a PhotonView, handed over as that PhotonView.
            PhotonLauncher launcher = Add<PhotonLauncher>(New("PhotonLauncher"), l =>
            {
                l.voiceRecorder = voice;
                l.template = EngineHost.Asset(() =>
                {
                    GameObject go = New("PlayerView");
                    Add<PlayerObserver>(go);
                    return Add<PhotonView>(go).gameObject;
                }).GetComponent<PhotonView>();
            });
            Add<PhotonRoomManager>(New("PhotonRoomManager"));
            // the player's head and hands as the room's other players see them (sent only when its _send is set)
            GameObject ik = New("IKTracker");
            // Set writes the tracker's private fields _head, _lHand and _rHand by name, each
            // pointing to an IKTransformTracker on a child of the IKTracker object.
            Add<IKTracker>(ik, t =>
            {
                Set(t, "_head", Add<IKTransformTracker>(New("Head", ik.transform)));
                Set(t, "_lHand", Add<IKTransformTracker>(New("LeftHand", ik.transform)));
                Set(t, "_rHand", Add<IKTransformTracker>(New("RightHand", ik.transform)));
            });
            // Takes the launcher made above, so the launcher must be built before this controller.
            Add<MultiPlayerStateController>(New("MultiPlayerStateController"), m => m.photon = launcher);
            GameObject game = New("MultiGameStateController");
            // The PhotonView is added to the game controller's object before the
            // MultiGameStateController itself.
            Add<PhotonView>(game);
            Add<MultiGameStateController>(game);
        }

        private static void BuildMultiplayer(Transform states, UICoreController core)
        {
            // Shown only in the ui state multiplayer, as OnlyThisState asks, not in states below
            // or above it.
            GameObject page = Page("Multiplayer", states, "multiplayer", StateSearchPattern.OnlyThisState);
            // While this page's state multiplayer is active, the mapping sets the game type to
            // MultiPlayer; that is how the shared race states tell a room race from a single
            // player one.
            Add<GameTypeState>(page, s => s.mapping = new[] { new GameTypeState.StateToGameType { state = "multiplayer", type = GameType.MultiPlayer } });
            BackButton(page.transform, core, "BackButton");

            // The room form is built inactive and only activated once all its controls are wired.
            GameObject create = NewUI("Create", page.transform);
            create.SetActive(false);
            GameObject codeDisplay = NewUI("Code", create.transform);
            // The form gets its two toggles, the Reserved slider, and the Code display with its
            // Value text for the new room's invite code.
            UICreateRoomController form = Add<UICreateRoomController>(create, c =>
            {
                c.spectator = LabelledToggle("Spectator", create.transform, "multiplayer.spectator");
                c.isPrivate = LabelledToggle("Private", create.transform, "multiplayer.private");
                c.code = Add<TextMeshProUGUI>(NewUI("Value", codeDisplay.transform));
                c.codeDisplay = codeDisplay;
                c.reservedController = ComboSlider("Reserved", create.transform);
            });
            // Adds a CreateRoom button under the form and hooks it to the form's CreateRoom method
            // by name.
            MenuButton(create.transform, "CreateRoom", form, "CreateRoom");
            create.SetActive(true);

            // The code pad is built inactive and is never activated here, so only the EnterCode
            // button shows it.
            GameObject join = NewUI("JoinCode", page.transform);
            join.SetActive(false);
            GameObject digits = NewUI("Digits", join.transform);
            // Only one Digit button is made here; the pad gets it as a GameObject to use as its
            // digit template.
            UIJoinInviteController pad = Add<UIJoinInviteController>(join, j =>
            {
                j.code = Add<TextMeshProUGUI>(NewUI("Code", join.transform));
                j.digit = LabelledButton(digits.transform, "Digit").gameObject;
            });
            // Join can only be assigned after Add returns, since the button calls a method on pad
            // itself.
            pad.join = MenuButton(join.transform, "Join", pad, "Join");
            // one panel at a time, as the page's buttons choose (the new room's form first)
            foreach (GameObject shown in new[] { create, join })
            {
                // Each button gets two persistent listeners, one per panel, each calling SetActive
                // with its own fixed flag. NewRoom sends create true and join false, and EnterCode
                // sends create false and join true, so a click always leaves exactly one panel
                // showing.
                Button choose = LabelledButton(page.transform, shown == create ? "NewRoom" : "EnterCode");
                EngineHost.AddPersistentListener(choose.onClick, create, "SetActive", shown == create);
                EngineHost.AddPersistentListener(choose.onClick, join, "SetActive", shown == join);
            }
        }

        private static void BuildRoom(Transform states)
        {
            // The room page belongs to the ui state join and stays inactive until all its
            // controllers are wired.
            GameObject page = Page("Room", states, "join", StateSearchPattern.OnlyThisState);
            page.SetActive(false);
            GameObject players = NewUI("Players", page.transform);
            GameObject scores = NewUI("Scores", page.transform);
            // The player list fills List with rows copied from the template, gets Bikes as its 3D
            // root, and drives the Scores leaderboard panel.
            Add<UIPlayerListController>(players, l =>
            {
                l.container = NewUI("List", players.transform).transform;
                l.root3D = New("Bikes", players.transform).transform;
                // Desks is set to an empty array, not left null.
                l.desks = new UIPlayerDesk[0];
                l.leaderboardPanel = scores;
                l.leaderboard = Add<UISimpleLeaderboardController>(scores, b =>
                {
                    b.container = NewUI("Entries", scores.transform).transform;
                    b.template = LeaderboardEntryTemplate();
                });
                // Each player row carries name, rank and flag, a Mute toggle and a Kick button,
                // and is handed over as its UIPlayerController.
                l.template = EngineHost.Asset(() =>
                {
                    GameObject go = NewUI("Player", null);
                    return Add<UIPlayerController>(go, c =>
                    {
                        c.playerName = Text("Name", go.transform);
                        c.xpRankLabel = Text("Rank", go.transform);
                        c.flag = Add<RawImage>(NewUI("Flag", go.transform));
                        c.mute = LabelledToggle("Mute", go.transform, "multiplayer.mute");
                        c.kick = NewButton("Kick", go.transform, "Kick");
                    }).gameObject;
                }).GetComponent<UIPlayerController>();
            });

            GameObject settings = NewUI("Settings", page.transform);
            GameObject options = NewUI("Choices", settings.transform);
            GameObject rules = NewUI("Rules", settings.transform);
            // The settings controller gets the title, the invite code text, the Joining object,
            // and separate MasterOnly and NonMasterOnly objects. The lap and league sliders sit in
            // Choices, while the rule toggles go in Rules and are passed as transforms, not as
            // toggles.
            OptionsMultiplayerController room = Add<OptionsMultiplayerController>(settings, o =>
            {
                o.title = Text("Title", settings.transform);
                o.pwdDisplay = Text("InviteCode", settings.transform);
                o.filterBeforeJoin = NewUI("Joining", settings.transform);
                o.multiplayerOptions = options;
                o.multiplayerOptionsFilterMaster = NewUI("MasterOnly", settings.transform);
                o.multiplayerOptionsFilterNonMaster = NewUI("NonMasterOnly", settings.transform);
                o.startButton = NewButton("Start", settings.transform, "Start");
                o.lapCount = ComboSlider("Laps", options.transform);
                o.league = ComboSlider("League", options.transform);
                o.bots = LabelledToggle("Bots", rules.transform, "multiplayer.bots").transform;
                o.weapons = LabelledToggle("Weapons", rules.transform, "multiplayer.weapons").transform;
                o.collisions = LabelledToggle("Collisions", rules.transform, "multiplayer.collisions").transform;
                o.turbo = LabelledToggle("Turbo", rules.transform, "multiplayer.turbo").transform;
                o.neon = LabelledToggle("Neon", rules.transform, "multiplayer.neon").transform;
                o.lockRoom = LabelledToggle("Lock", rules.transform, "multiplayer.lock").transform;
                // UICustomTrackToggle and its UITrackSelector share the Tracks object. The
                // selector gets a track toggle template, a Play object and a medal counter.
                o.trackSelectorDisplay = Add<UICustomTrackToggle>(NewUI("Tracks", settings.transform), t => t.trackSelector = Add<UITrackSelector>(t.gameObject, s =>
                {
                    s.trackToggle = TrackToggleTemplate();
                    s.playButton = NewUI("Play", t.transform);
                    s.medalCounter = MedalCounter(t.transform);
                }));
                // Nothing else in the menu is hidden when options open, so an empty array is given
                // instead of null.
                o.menuPartsToHideForOptions = new GameObject[0];
            });
            // Options and OptionsBack both call ToggleOptions, one to open the Choices panel and
            // one to close it again. Both are assigned after Add because they target room itself.
            room.optionsButton = MenuButton(settings.transform, "Options", room, "ToggleOptions").gameObject;
            room.optionsBackButton = MenuButton(options.transform, "OptionsBack", room, "ToggleOptions").gameObject;
            page.SetActive(true);
        }
    
        /// <summary>The room's race: loading, start line (the ready window), end of race (the arrivals) and the cancel before the start.</summary>
        private static void BuildMultiplayerRace(Transform states, InGamePauseController pause)
        {
            // Loading gets an empty list of ui states to leave first, so it leaves none.
            Add<MultiplayerLoadingState>(GameState("loading", states), s => s.uiStatesToLeaveBeforeLoading = new List<string>());
            // The start line runs in room mode and uses the pause controller as its motoFollower.
            Add<MultiplayerStartLineState>(GameState("startline", states), s =>
            {
                s.multiplayer = true;
                s.motoFollower = pause;
                s.startLineUi = StartWindow();
            });
            Add<MultiplayerEndOfRaceState>(GameState("endofrace", states), s =>
            {
                s.motoFollower = pause;
                s.endLineUi = EndWindow();
            });
            // Abort in the start window pushes this state onto the game state machine.
            Add<CancelRaceState>(GameState("cancelrace", states));
        }

        /// <summary>The start line's window in a room (a prefab): the tip, the riders with their ready ticks, Ready, Start and ForceReady, and Abort (the game state cancelrace).</summary>
        private static Transform StartWindow()
        {
            // Its own Canvas with a GraphicRaycaster lets the window draw and take clicks by
            // itself.
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("StartWindow", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                GameObject players = NewUI("Players", go.transform);
                InGameStartWindow window = Add<InGameStartWindow>(go, w =>
                {
                    w.tip = PopupText(go.transform, "Tip");
                    w.playerListContainer = NewUI("List", players.transform).transform;
                    w.playerDisplay = EngineHost.Asset(() =>
                    {
                        // The rider row template is only a Name text and a Ready image, with no
                        // controller of its own.
                        GameObject row = NewUI("Rider", null);
                        Text("Name", row.transform);
                        Add<Image>(NewUI("Ready", row.transform));
                        return row;
                    }).transform;
                });
                window.readyButton = MenuButton(go.transform, "Ready", window, "Ready").gameObject;
                window.startButton = MenuButton(go.transform, "Start", window, "StartMultiplayer").gameObject;
                window.forceReady = MenuButton(go.transform, "ForceReady", window, "ForceOtherPlayersReady").gameObject;
                // Abort goes through a UIStateController, not the window: its PushState pushes
                // cancelrace onto the state machine game.
                UIStateController cancel = Add<UIStateController>(go, s =>
                {
                    s.stateMachine = "game";
                    s.stateToPush = "cancelrace";
                });
                window.abortButton = MenuButton(go.transform, "Abort", cancel, "PushState").gameObject;
                return go;
            }).transform;
        }

        /// <summary>The end of a room's race (a prefab): the time left, the arrived riders with their times, and Continue back to the room.</summary>
        private static Transform EndWindow()
        {
            return EngineHost.Asset(() =>
            {
                // Built like the start window, with its own Canvas and GraphicRaycaster.
                GameObject go = NewUI("EndWindow", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                GameObject arrivals = NewUI("Arrivals", go.transform);
                InGameEndMultiPlayerWindow window = Add<InGameEndMultiPlayerWindow>(go, w =>
                {
                    w.raceEnds = Text("RaceEnds", go.transform);
                    w.playerListContainer = NewUI("List", arrivals.transform).transform;
                    w.playerDisplay = EngineHost.Asset(() =>
                    {
                        // Each arrival row is a Name text and a Time text, copied into List for
                        // each rider.
                        GameObject row = NewUI("Rider", null);
                        Text("Name", row.transform);
                        Text("Time", row.transform);
                        return row;
                    }).transform;
                });
                // Continue calls the window's LeaveMultiplayerRace by name.
                window.continueButton = MenuButton(go.transform, "Continue", window, "LeaveMultiplayerRace").gameObject;
                return go;
            }).transform;
        }
    }
}
