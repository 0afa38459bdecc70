using System;
using System.Collections.Generic;
using System.Globalization;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SpatialTracking;
using UnityEngine.UI;
using UnityEngine.XR;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// What the game offers its hardware and a host program: the VR rig's hands and controllers
    /// (placed from the controllers' calibration files), the Flyser rig, the input controller that
    /// hands the chosen input to the bike with the Input System's buttons and sticks, the head
    /// tracker the chest input reads, the motion seats' telemetry (HSimRacing, the telemetry
    /// sender and the D-BOX structures, each on only with its config file), the PC build's second
    /// screen, the tracks' ad boards, the debug tools, and the host's device events (head and
    /// controller poses, thumbsticks, gamepad axes).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The build's server type when the start picks it (--target), else null: the build settings' own.</summary>
        public static ServerType? Target;

        /// <summary>The boot scene's part: the hands, the controllers, the motion seats and the second screen.</summary>
        private static void BuildRigs(Transform rig, Camera gameCamera, Transform leftAnchor, Transform rightAnchor)
        {
            // the headset moves the game and UI cameras (the engine's tracked pose driver)
            Add<TrackedPoseDriver>(gameCamera.gameObject);
            Add<TrackedPoseDriver>(rig.Find("UICamera").gameObject);
            Transform leftOffset, rightOffset;
            Transform left = Hand(leftAnchor, XRNode.LeftHand, out leftOffset);
            Transform right = Hand(rightAnchor, XRNode.RightHand, out rightOffset);
            // the hands' offset on the controllers: by the platform, or on PC by the controllers' file
            Add<VRHandControllerPositioner>(rig.gameObject, p =>
            {
                p.leftHand = left;
                p.rightHand = right;
                p.leftHandOffset = leftOffset;
                p.rightHandOffset = rightOffset;
                p.referencePosition = new[] { New("Quest", rig).transform, New("PCVR", rig).transform, New("PSVR", rig).transform };
            });

            // the hands' grips grab what is in reach: the calibration box, while the rider waits at the start line
            Add<VRObjectGrabber>(New("VRObjectGrabber"), g => g.gameState = new List<string> { "startline" });

            Add<VRControllerInput>(New("VRControllerInput"), c =>
            {
                c.mappings = new List<VRControllerInput.Mapping>();
                Set(c, "_current", new VRControllerInput.Mapping { mode = VRController.Mode.Oculus });
                Set(c, "_gamepad", new VRControllerInput.Mapping { mode = VRController.Mode.XBoxONE });
            });
            foreach (XRNode node in new[] { XRNode.LeftHand, XRNode.RightHand })
            {
                GameObject controller = New(node == XRNode.LeftHand ? "LeftController" : "RightController", rig);
                Add<VRController>(controller, c =>
                {
                    c.node = node;
                    c.oculus = New("Oculus", controller.transform);
                    c.vive = New("Vive", controller.transform);
                    c.wmr = New("WMR", controller.transform);
                    c.knuckles = New("Knuckles", controller.transform);
                });
            }
            // the motion seats: each reads its config file as it wakes, and stays off without one
            Add<HSimRacing>(New("HSimRacing"));
            Add<Telemetry.TelemetryManager>(New("TelemetryManager"));
            Add<Telemetry.TelemetryDBoxManager>(New("TelemetryDBoxManager"));

            // the PC build's second screen (the view for a capture, on with captureConfig.json) and
            // its recorder (F9 starts and stops the recording)
            if (Globals.Settings.target.type != ServerType.QuestPC)
            {
                return;
            }
            GameObject screen = NewUI("SecondScreen", null);
            Add<Canvas>(screen, c => c.enabled = false);
            GameObject view = NewUI("View", screen.transform);
            Add<AspectRatioFitter>(view);
            Add<SecondScreenOverlay>(screen, s => s.img = Add<RawImage>(view));
            Add<OBSRecorder>(screen, r =>
            {
                r.key = KeyCode.F9;
                r.indicatorParent = screen.transform;
                r.indicatorScale = Vector3.one;
            });
        }

        /// <summary>The UI scene's part: the controls' button mapping in the options, and the debug page.</summary>
        private static void BuildRigPages(Transform states)
        {
            // each of the default input's buttons: a click, then the controller's button to use
            Transform buttons = NewUI("Buttons", states.Find("Options/Controls")).transform;
            foreach (string field in new[] { "accelerateButton", "brakeButton", "fireButton", "energyButton", "pauseButton", "recenterButton" })
            {
                Button button = LabelledButton(buttons, field);
                SelectControllerInput select = Add<SelectControllerInput>(button.gameObject, c =>
                {
                    c.fieldName = field;
                    c.buttonLabel = button.GetComponentInChildren<TextMeshProUGUI>();
                });
                EngineHost.AddPersistentListener(button.onClick, select, "StartSelection");
            }
            BuildDebug(states);
        }

        /// <summary>
        /// The debug tools as a build offers them: the D+E+B key chord (DebugManager) shows the main
        /// menu's Debug entry, whose page opens the debug window (a toggle for each shader's
        /// renderers, and rendering and physics switches) and switches on the recorders of a profiler
        /// capture and a stutter log for the races; the error panel ErrorManager shows.
        /// </summary>
        private static void BuildDebug(Transform states)
        {
            GameObject page = Page("Debug", states, "debug", StateSearchPattern.OnlyThisState);
            BackButton(page.transform, Add<UIStateController>(page, s => s.stateToPush = ""), "PopState");

            // the window hides itself as it wakes; its button shows it
            GameObject window = NewUI("DebugWindow", page.transform);
            Transform list = NewUI("Shaders", window.transform).transform;
            InGameDebugWindow debug = Add<InGameDebugWindow>(window, w =>
            {
                w.feedback = Add<TextMeshProUGUI>(NewUI("Feedback", window.transform));
                w.container = list;
                w.template = EngineHost.Asset(() =>
                {
                    Toggle toggle = LabelledToggle("Shader", null, "");
                    toggle.GetComponentInChildren<LocalizedText>().enabled = false;
                    return toggle.gameObject;
                }).GetComponent<Toggle>();
                w.sharpen = new List<OVRPlugin.LayerSharpenType> { OVRPlugin.LayerSharpenType.None, OVRPlugin.LayerSharpenType.Normal, OVRPlugin.LayerSharpenType.Quality };
            });
            foreach (string method in new[] { "ToggleACES", "ToggleInterpolate", "ToggleAA", "ToggleSharpen", "ToggleDynRes" })
            {
                MenuButton(window.transform, method.Substring(6), debug, method);
            }
            MenuButton(page.transform, "Window", window, "SetActive", true);
            // the recorders of a profiler capture and a stutter log: once switched on, they record while racing
            GameObject recorders = New("Recorders", Object.FindObjectOfType<VRacer.GameLogic.RaceState>(true).transform, false);
            Add<RuntimeProfilerRecorder>(recorders);
            Add<RuntimeStutteringRecorder>(recorders);
            MenuButton(page.transform, "Record", recorders, "SetActive", true);

            Add<DebugManager>(New("DebugManager"));
            GameObject errors = NewUI("ErrorPanel", null);
            Add<Canvas>(errors);
            Add<GraphicRaycaster>(errors);
            Add<ErrorManager>(errors, e =>
            {
                e.errorPanel = errors;
                e.errorLabel = Add<TextMeshProUGUI>(NewUI("Message", errors.transform));
                e.closeButton = LabelledButton(errors.transform, "Close");
            });
        }

        /// <summary>A hand: its anchor follows the controller, an offset (the controller's calibration) holds the hand's body and its finger pointer.</summary>
        private static Transform Hand(Transform anchor, XRNode node, out Transform offset)
        {
            Add<VRHand>(anchor.gameObject, h => h.node = node);
            offset = New("Offset", anchor).transform;
            GameObject hand = New("Hand", offset);
            Add<Rigidbody>(hand, r => r.isKinematic = true);
            Add<HandAnimationController>(hand, a => a.handType = node == XRNode.LeftHand ? HandType.left : HandType.right);
            Add<VRPointer>(New("Pointer", hand.transform));
            return hand.transform;
        }

        /// <summary>
        /// The MainBike scene's part: the head tracker the chest input reads, the bike's telemetry,
        /// the race's camera, the input controller (it hands the input to the bike when it starts, the
        /// bike being there) with the Input System's buttons and sticks, and the Flyser rig.
        /// </summary>
        private static void BuildBikeRigs(GameObject bike)
        {
            BikeEngine engine = bike.GetComponent<BikeEngine>();
            Add<BikeHeadTracker>(bike, h =>
            {
                h.trackingReference = engine.trackingReference;
                h.activeStates = new List<string> { "startline", "startrace", "racing" };
                h.mouseControlStatePattern = new ListeningToStates { states = "racing", searchPattern = StateSearchPattern.OnlyThisState };
            });
            Add<HSimRacingController>(bike);
            Add<TelemetryBikeConnector>(bike);

            // the game camera renders the race, the UI camera the menus
            GameObject camera = New("Camera", GameObject.Find("GameStates").transform);
            Add<StateActivated>(camera, a =>
            {
                a.stateMachine = "game";
                a.statePattern = new ListeningToStates { states = "startline,startrace,racing,endofrace", searchPattern = StateSearchPattern.OnlyThisState };
            });
            Add<VRacer.GameLogic.CameraState>(camera);

            GameObject input = New("InputController");
            Add<InputController>(input);
            Add<PlayerInput>(input, p => p.actions = InputActionAsset.FromJson(Load<TextAsset>("Settings/InputActions").text));
            // the Flyser rig, which hands its input to the input controller: on with its flyser.json only
            Add<FlyserController>(New("FlyserController"), f => f.settings = new FlyserController.FlyserSettings());
        }

        /// <summary>
        /// The track's ad boards (blank quads beyond the borders, one wide, one square) and the ads
        /// renderer: its cameras' rects are the ads' places in the ads' texture, and each board is
        /// mapped to an ad of its shape and given the animated ads material as the track loads.
        /// </summary>
        private static void BuildAds(GameObject track)
        {
            GameObject ads = New("Ads", track.transform);
            List<Camera> cameras = new List<Camera>();
            foreach (Rect rect in new[] { new Rect(0f, 0.5f, 1f, 0.5f), new Rect(0f, 0f, 0.5f, 0.5f), new Rect(0.5f, 0f, 0.5f, 0.5f) })
            {
                Camera camera = Add<Camera>(New("Ad" + cameras.Count, New("AdRoot" + cameras.Count, ads.transform).transform));
                camera.rect = rect;
                camera.enabled = false;
                cameras.Add(camera);
            }
            track.GetComponent<Track>().ads = Add<PubRenderer>(ads, r =>
            {
                r.adCameras = cameras;
                r.pubAnimation = new Material(Shader.Find("Unlit/Texture"));
                r.packAdsInSingleDrawcall = false;
            });
            foreach (int ratio in new[] { 2, 1 })
            {
                GameObject board = New("Board", track.transform);
                board.transform.position = RingPoint(30 + 40 * ratio, BorderEdge + 10f) + Vector3.up * 5f;
                Mesh quad = new Mesh();
                quad.vertices = new[] { new Vector3(-ratio, -1f, 0f), new Vector3(ratio, -1f, 0f), new Vector3(ratio, 1f, 0f), new Vector3(-ratio, 1f, 0f) };
                quad.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
                quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                Add<MeshFilter>(board, f => f.sharedMesh = quad);
                Add<MeshRenderer>(board);
                Add<Pub>(board, p => p.ratio = ratio);
            }
        }

        // ---- the host's devices ----

        /// <summary>
        /// A device event: "head X Y Z" (the headset's position, metres from where it was
        /// centred: x right, y up, z forward), "hand L|R X Y Z [ROLL]" (a controller's position
        /// and its roll in degrees), "stick L|R X Y" (a controller's thumbstick, -1..1) and
        /// "axis NAME V" (a gamepad axis, e.g. Horizontal, HorizontalRight, Axis3); false if
        /// the command is none of these or its values are not understood.
        /// </summary>
        public static bool DeviceEvent(string command, string arg)
        {
            string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] v = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                if (!float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) && !(i == 0 && command != "head"))
                {
                    return false;
                }
            }
            bool leftHand = a.Length > 0 && a[0].ToUpperInvariant() == "L";
            bool hand = a.Length > 0 && (leftHand || a[0].ToUpperInvariant() == "R");
            switch (command)
            {
                case "head":
                    if (a.Length != 3)
                    {
                        return false;
                    }
                    EngineHost.XRPose(XRNode.Head, new Vector3(v[0], v[1], v[2]), Quaternion.identity);
                    return true;
                case "hand":
                    if (!hand || (a.Length != 4 && a.Length != 5))
                    {
                        return false;
                    }
                    EngineHost.XRPose(leftHand ? XRNode.LeftHand : XRNode.RightHand, new Vector3(v[1], v[2], v[3]), Quaternion.Euler(0f, 0f, a.Length == 5 ? v[4] : 0f));
                    return true;
                case "stick":
                    if (!hand || a.Length != 3)
                    {
                        return false;
                    }
                    string stick = "<XRController>{" + (leftHand ? "LeftHand" : "RightHand") + "}/thumbstick/";
                    EngineHost.SetAxis(stick + "x", v[1]);
                    EngineHost.SetAxis(stick + "y", v[2]);
                    return true;
                case "axis":
                    if (a.Length != 2)
                    {
                        return false;
                    }
                    EngineHost.SetAxis(a[0], v[1]);
                    return true;
                default:
                    return false;
            }
        }
    }
}
