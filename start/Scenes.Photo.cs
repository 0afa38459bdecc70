using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// Photos: photo mode (ui state photomode, from a replay) hands the rider the handheld photo
    /// camera beside the followed bike, the race's pause window hands it too; its photos go to the
    /// in-game roll (PhotoPanelManager) or are shared to the screenshot library (ServerManager);
    /// the main menu's slide show shows the roll's photos.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildPhotoMode(Transform states)
        {
            Add<PhotoPanelManager>(New("PhotoPanelManager"));

            GameObject photo = New("PhotoMode", states);
            Add<StateActivated>(photo, s => s.statePattern = new ListeningToStates { states = "photomode", searchPattern = StateSearchPattern.OnlyThisState });
            Add<PhotoModeState>(photo, p =>
            {
                p.photoCamera = PhotoCameraTemplate();
                p.photoCameraInitialRelativePosition = new Vector3(0f, -0.3f, 0.5f);
            });

            // the slide show of the main menu: the roll's photos one after the other
            GameObject show = Page("SlideShow", states, "selectmode", StateSearchPattern.OnlyThisState);
            GameObject frame = NewUI("Frame", show.transform);
            Add<UIPhotoPanel>(show, p =>
            {
                p.frame = frame.GetComponent<RectTransform>();
                p.img = Add<RawImage>(NewUI("Photo", frame.transform));
                Add<AspectRatioFitter>(p.img.gameObject);
                p.tip = Add<LocalizedText>(Text("Tip", frame.transform).gameObject, t => t.key = "slideshow.tip").gameObject;
            });
        }

        /// <summary>
        /// The handheld photo camera (a prefab): its lens (the camera it renders with), the tablet
        /// with its screen (the preview frame, the review image) and the controller's panels, one a
        /// mode: off (turn on), aim (take the photo, zoom, the aspect and the effects: colour
        /// grading, chromatic aberration, vignette), review (share, save to the roll, retry) and
        /// the roll (previous, next, share, delete); exit in every mode but off.
        /// </summary>
        internal static PhotoCamera PhotoCameraTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = New("PhotoCamera");
                Add<Camera>(New("Lens", go.transform));
                Transform tablet = New("Tablet", go.transform).transform;
                GameObject screen = NewUI("Screen", tablet);
                Add<Canvas>(screen, c => c.renderMode = RenderMode.WorldSpace);
                Add<GraphicRaycaster>(screen);
                RawImage frame = Add<RawImage>(NewUI("Frame", screen.transform));
                Add<AspectRatioFitter>(frame.gameObject, f => f.aspectMode = AspectRatioFitter.AspectMode.FitInParent); // the aspect chosen, within the screen
                PhotoCamera camera = Add<PhotoCamera>(go, c =>
                {
                    c.tablet = tablet;
                    c.previewFrame = frame;
                    c.teleport = New("Teleport", go.transform);
                });
                Material previewMaterial = new Material(Shader.Find("VRacer/PhotoPreview"));
                PhotoCameraController controller = Add<PhotoCameraController>(screen, c =>
                {
                    c.photoCamera = camera;
                    c.passthroughPostFx = New("PassthroughFx", screen.transform);
                    c.photoFx = PhotoCanvas("PhotoFx", previewMaterial, false);
                    c.photoFxWithLogo = PhotoCanvas("PhotoFxWithLogo", previewMaterial, true);
                    c.photoWithLogo = PhotoCanvas("PhotoWithLogo", previewMaterial, true);
                    c.viewFrame = NewUI("ViewFrame", screen.transform);
                    c.shareMessage = Text("Shared", screen.transform, "Shared").gameObject;
                    c.rollMessage = Text("Saved", screen.transform, "Saved to the roll").gameObject;
                    c.mrButton = NewUI("MixedReality", screen.transform);
                    c.preview = Add<RawImage>(NewUI("ReviewImage", screen.transform), r => r.material = previewMaterial);
                    c.aspects = Load<AspectRatios>("Settings/AspectRatios");
                    c.capture = new[] { VRInput.Button.RIndexTrigger };
                    c.replaySpeed = ComboSlider(screen.transform, "Speed");
                    c.aspectCombo = AspectSelector(screen.transform);
                    c.fxToggles = new System.Collections.Generic.List<PhotoCameraController.FxToggle>();
                });
                camera.controller = controller;
                controller.exitButton = MenuButton(screen.transform, "Exit", controller, "Exit").gameObject;
                controller.rollButton = MenuButton(screen.transform, "OpenRoll", controller, "SetMode", (int)PhotoCameraController.Mode.Roll);

                PhotoMode(screen.transform, PhotoCameraController.Mode.Off, m => MenuButton(m, "TurnOn", controller, "TurnOn"));
                PhotoMode(screen.transform, PhotoCameraController.Mode.Aim, m =>
                {
                    MenuButton(m, "TakePhoto", controller, "TakePhoto");
                    MenuButton(m, "ZoomIn", controller, "ZoomIn");
                    MenuButton(m, "ZoomOut", controller, "ZoomOut");
                    MenuButton(m, "ZoomStop", controller, "ZoomStop");
                    PhotoEffects(m, controller);
                });
                PhotoMode(screen.transform, PhotoCameraController.Mode.Review, m =>
                {
                    controller.shareButton = MenuButton(m, "Share", controller, "Share").gameObject;
                    controller.saveToRoll = MenuButton(m, "SaveToRoll", controller, "SaveToInGameRoll").gameObject;
                    MenuButton(m, "Retry", controller, "Retry");
                });
                PhotoMode(screen.transform, PhotoCameraController.Mode.Roll, m =>
                {
                    PhotoRoll roll = Add<PhotoRoll>(m.gameObject, r =>
                    {
                        RawImage img = Add<RawImage>(NewUI("Photo", m));
                        Set(r, "img", img);
                        Set(r, "aspect", Add<AspectRatioFitter>(img.gameObject));
                        Set(r, "label", Text("Index", m));
                    });
                    MenuButton(m, "Previous", roll, "Previous");
                    MenuButton(m, "Next", roll, "Next");
                    MenuButton(m, "ShareFromRoll", roll, "Share");
                    MenuButton(m, "Delete", roll, "Delete");
                });
                return go;
            }).GetComponent<PhotoCamera>();
        }

        /// <summary>A panel of the photo camera shown in one mode.</summary>
        private static void PhotoMode(Transform parent, PhotoCameraController.Mode mode, System.Action<Transform> fill)
        {
            GameObject go = NewUI(mode.ToString(), parent);
            // the roll's panel shows a photo as it turns on: it starts off; the others' effects bind their sliders at the start
            go.SetActive(mode != PhotoCameraController.Mode.Roll);
            Add<PhotoCameraModeController>(go, m => m.mode = mode);
            fill(go.transform);
        }

        /// <summary>The photo's effects: a toggle each, showing its panel of sliders (one panel at a time).</summary>
        private static void PhotoEffects(Transform parent, PhotoCameraController controller)
        {
            Transform panels = NewUI("Effects", parent).transform;
            PhotoFxColorGrading grading = PhotoEffect<PhotoFxColorGrading>("ColorGrading", parent, panels, controller, g =>
            {
                VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
                profile.Add<ColorAdjustments>();
                profile.Add<WhiteBalance>();
                Set(g, "volume", Add<Volume>(g.gameObject, v => Set(v, "sharedProfile", profile)));
                g.colorExposure = Add<Slider>(NewUI("Exposure", g.transform));
                g.colorTemperature = Add<Slider>(NewUI("Temperature", g.transform));
                g.colorContrast = Add<Slider>(NewUI("Contrast", g.transform));
                g.colorSaturation = Add<Slider>(NewUI("Saturation", g.transform));
            });
            controller.colorGradingFx = grading;
            PhotoEffect<PhotoFxChromatic>("Chromatic", parent, panels, controller, c => c.intensity = Add<Slider>(NewUI("Intensity", c.transform)));
            PhotoEffect<PhotoFxVignette>("Vignette", parent, panels, controller, v =>
            {
                v.smoothness = Add<Slider>(NewUI("Smoothness", v.transform));
                v.intensity = Add<Slider>(NewUI("Intensity", v.transform));
            });
        }

        private static T PhotoEffect<T>(string name, Transform toggles, Transform panels, PhotoCameraController controller, System.Action<T> setup) where T : PhotoFxBase
        {
            GameObject panel = NewUI(name, panels);
            T fx = Add<T>(panel, setup);
            controller.fxToggles.Add(new PhotoCameraController.FxToggle { toggle = Add<Toggle>(NewUI(name + "Fx", toggles)), panel = panel.transform });
            return fx;
        }

        /// <summary>The aspect of the photo: the one shown, the previous and the next.</summary>
        private static ComboSelectorController AspectSelector(Transform parent)
        {
            GameObject go = NewUI("Aspect", parent);
            return Add<ComboSelectorController>(go, c =>
            {
                c.valueLabel = Text("Value", go.transform);
                c.previous = LabelledButton(go.transform, "Previous");
                c.next = LabelledButton(go.transform, "Next");
            });
        }

        /// <summary>A photo's frame (a canvas prefab) laid over the photo when it is saved or shared: the photo (an image the photo fills, with the preview's effects) and, with the logo, the rider's name.</summary>
        private static Canvas PhotoCanvas(string name, Material preview, bool logo)
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI(name, null);
                Add<Canvas>(go, c => c.renderMode = RenderMode.WorldSpace);
                Add<RawImage>(NewUI("Photo", go.transform), r => r.material = preview);
                if (logo)
                {
                    Text("Rider", go.transform);
                }
                return go;
            }).GetComponent<Canvas>();
        }
    }
}
