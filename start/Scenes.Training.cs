using System.Collections.Generic;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;
using VRacer.UI.View;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// Training, the beginner's first ride, led by the "training" state machine: on its menu page
    /// (ui state training, TrainingState) the leaning lesson with the leaning grid and the training
    /// bike that lean with the player's head, the head's wrong pose, then the race on the training
    /// bike; in the race (InGameTrainingState, beside the bike) the calibration, the race on track 1
    /// and its end, back to the page, which ends the training. The riders and the tutorial track
    /// are art: blank placeholders.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildTraining(Transform states, UICoreController core)
        {
            GameObject page = Page("Training", states, "training", StateSearchPattern.OnlyThisState);
            Add<GameTypeState>(page, s => s.mapping = new[] { new GameTypeState.StateToGameType { state = "training", type = GameType.Training } });
            Add<GameModeState>(page, s => s.mapping = new[] { new GameModeState.StateToGameMode { state = "training", mode = GameMode.Training } });
            // the race on the training bike: the page is pinned, the game loads the training's track
            UIStateController race = Add<UIStateController>(New("Race", page.transform), s =>
            {
                s.stateMachine = "game";
                s.stateToPush = "loading";
                s.stateMachineToPin = "ui";
            });
            GameObject warning = NewUI("LookStraight", page.transform);
            Add<TextMeshProUGUI>(warning, t => t.text = "Look straight ahead");
            Transform biker = New("BikerPosition", page.transform).transform;
            BackButton(page.transform, core, "BackButton");
            Add<TrainingState>(page, t =>
            {
                t.trainingMessage = TrainingMessage(page.transform);
                t.previous = TrainingButton(page.transform, "Previous", "PushPreviousSiblingState");
                t.next = TrainingButton(page.transform, "Next", "PushNextSiblingState");
                t.nextTry = TrainingButton(page.transform, "Try", "PushNextSiblingState");
                t.playButton = race;
                t.warningCanvas = warning.transform;
                t.bikerPosition = biker;
                t.bikerLeaning = EngineHost.Asset(() =>
                {
                    // the rider animated for the lesson, with the tips its head comes near (none here)
                    GameObject go = New("LeaningRider");
                    Add<Animator>(go);
                    Add<TutorialPlayer>(go, p =>
                    {
                        p.head = New("Head", go.transform).transform;
                        p.trigger = new Transform[0];
                        p.text = new string[0];
                    });
                    return go;
                }).transform;
                t.bikerHeadWrong = Rider("HeadWrongRider");
                t.rangeGrid = LeaningGrid();
                t.bike = TrainingBike();
                t.statesWhereNextIsHidden = new List<string> { "grid0movelefttry", "grid0moverighttry" };
                t.statesWhereTryIsShown = new List<string>();
            });
        }

        /// <summary>In the race, beside the bike: the training's instructions (a prefab: the message, previous and next) under the bike's windows.</summary>
        private static void BuildInGameTraining()
        {
            InGamePauseController follower = Object.FindObjectOfType<InGamePauseController>();
            GameObject go = New("Training", follower.transform);
            Add<StateActivated>(go, s =>
            {
                s.stateMachine = "game";
                s.statePattern = new ListeningToStates { states = "startline,startrace,racing,endofrace", searchPattern = StateSearchPattern.OnlyThisState };
                // on through the race: not switched off and on as the game passes from one state to the next
                s.activateOnLateUpdate = true;
            });
            Add<InGameTrainingState>(go, t =>
            {
                t.motoFollower = follower;
                t.statesWhereNextIsHidden = new List<string> { "calibrate" };
                t.ui = EngineHost.Asset(() =>
                {
                    GameObject ui = NewUI("TrainingWindow", null);
                    Add<Canvas>(ui);
                    Add<GraphicRaycaster>(ui);
                    TrainingMessage(ui.transform);
                    TrainingButton(ui.transform, "Previous", "PushPreviousSiblingState");
                    TrainingButton(ui.transform, "Next", "PushNextSiblingState");
                    return ui;
                }).transform;
            });
        }

        private static TextRevealer TrainingMessage(Transform parent)
        {
            GameObject go = NewUI("Message", parent);
            Add<TextMeshProUGUI>(go);
            return Add<TextRevealer>(go);
        }

        /// <summary>A button stepping the training state machine.</summary>
        private static Button TrainingButton(Transform parent, string label, string method)
        {
            Button button = LabelledButton(parent, label);
            UIStateController state = Add<UIStateController>(button.gameObject, s =>
            {
                s.stateMachine = "training";
                s.stateToPush = "";
            });
            EngineHost.AddPersistentListener(button.onClick, state, method);
            return button;
        }

        /// <summary>A rider showing the pose of a lesson (a prefab): art, a blank placeholder.</summary>
        private static Transform Rider(string name)
        {
            return EngineHost.Asset(() => New(name)).transform;
        }

        /// <summary>
        /// The leaning grid (a prefab): the lean, counter-steer and vertical handlebar grids, each
        /// under its root, the mark that follows the head (or the handlebar), and the handlebars.
        /// </summary>
        private static LeaningRangeGrid LeaningGrid()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("LeaningGrid");
                GameObject lean = New("Lean", go.transform);
                GameObject counter = New("CounterSteer", go.transform);
                GameObject vertical = New("VerticalHandleBar", go.transform);
                return Add<LeaningRangeGrid>(go, g =>
                {
                    g.leanRoot = lean;
                    g.counterSteerRoot = counter;
                    g.verticalRoot = vertical;
                    g.grid = new[] { New("Grid", lean.transform).transform, New("Grid", counter.transform).transform, New("Grid", vertical.transform).transform };
                    g.headset = New("Headset", go.transform).transform;
                    g.counterSteer = New("Handlebar", counter.transform).transform;
                    g.verticalHandleBar = New("Handlebar", vertical.transform).transform;
                    g.lines = new GameObject[0];
                }).gameObject;
            }).GetComponent<LeaningRangeGrid>();
        }

        /// <summary>
        /// The training bike (a prefab): it leans as the grid reads the player, on its tutorial
        /// track; its rider is art (a placeholder left asleep, whose pose the bike sets).
        /// </summary>
        private static BikeTrainingController TrainingBike()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("TrainingBike");
                Transform bike = New("Bike", go.transform).transform;
                GameObject rider = New("Rider", bike, false);
                Add<TutorialTrack>(New("TutorialTrack", go.transform), t => t.material = new Material(Shader.Find("Unlit/Texture")) { name = "TutorialTrack" });
                return Add<BikeTrainingController>(go, b =>
                {
                    b.bike = bike;
                    b.angle = 30f;
                    b.character = Add<IKPoseCharacter>(rider);
                }).gameObject;
            }).GetComponent<BikeTrainingController>();
        }

        /// <summary>
        /// The training videos of the livery editor: blank clips (the films are art) named as
        /// their subtitles are, under StreamingAssets (NAME_ENGLISH.srt, NAME_FRENCH.srt).
        /// </summary>
        private static Meltetor.VideoList TrainingVideos()
        {
            Meltetor.VideoList list = ScriptableObject.CreateInstance<Meltetor.VideoList>();
            list.clips = new List<UnityEngine.Video.VideoClip>();
            foreach (string name in new[] { "livery_paint", "livery_decals" })
            {
                UnityEngine.Video.VideoClip clip = EngineHost.Placeholder<UnityEngine.Video.VideoClip>(name);
                Set(clip, "m_Length", 20.0);
                list.clips.Add(clip);
            }
            return list;
        }

        /// <summary>
        /// The video player (a prefab): its screen, the subtitles read from the clip's .srt file,
        /// play and pause, next, previous and exit.
        /// </summary>
        private static GameObject TrainingVideo()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("TrainingVideo", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                UnityEngine.Video.VideoPlayer player = Add<UnityEngine.Video.VideoPlayer>(go);
                TextMeshProUGUI subtitles = Add<TextMeshProUGUI>(NewUI("Subtitles", go.transform));
                Meltetor.VideoController video = Add<Meltetor.VideoController>(go, v =>
                {
                    v.width = 640;
                    v.height = 360;
                    v.player = player;
                    v.root = go;
                    v.img = Add<RawImage>(NewUI("Screen", go.transform));
                    v.freeZone = Add<SphereCollider>(go);
                    v.subs = Add<Meltetor.SubtitleManager>(go, m =>
                    {
                        m.videoPlayer = player;
                        m.subtitleText = subtitles;
                    });
                });
                video.playButtonImage = MenuButton(go.transform, "PlayPause", video, "PlayPause").GetComponent<Image>();
                video.next = MenuButton(go.transform, "Next", video, "Next").gameObject;
                video.previous = MenuButton(go.transform, "Previous", video, "Previous").gameObject;
                MenuButton(go.transform, "Exit", video, "Exit");
                Set(video, "_handles", new Meltetor.VR.HandHandle[0]);
                return go;
            });
        }
    }
}
