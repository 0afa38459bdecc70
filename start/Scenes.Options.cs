/*
 * Builds the options page for the ui state "options" and, before it, the music manager and the
 * sound manager's clip tables. BuildOptions creates the page with its two back buttons, then fills
 * five sections. Each section is made of labelled widgets from the small factory helpers at the
 * end of the class. Each section ends by adding one controller component and handing it those
 * widgets through fields, so every widget has to exist before that controller's setup lambda runs.
 * ChooseLanguage is the one public entry; it is separate from building and writes the language to
 * the profile and the localization manager.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VRacer.UI.View;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// The options page (ui state "options"): sound, graphics, comfort, controls and display, each
    /// control bound to the local settings by the game's own controllers; the music manager on
    /// FMOD's buses and the sounds the announcer plays.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the whole page under parent; the five section calls run in order, so their roots
        /// are created under the page in that order.
        /// </summary>
        private static void BuildOptions(Transform parent)
        {
            // The sound objects do not depend on the page; BuildSound looks up a
            // UnityAudioSoundManager that already exists, so one must be in the scene when this
            // runs.
            BuildSound();

            // The page is matched on the exact "options" state only, not on its children.
            GameObject page = Page("Options", parent, "options", StateSearchPattern.OnlyThisState);
            // The labels below use bare keys such as "back" or "sound"; the LocalizedSpace named
            // "options" on the page holds the space they belong to.
            Add<LocalizedSpace>(page, s => s.space = "options");
            Add<UIPassthrough>(page);

            GameObject back = TextButton("Back", page.transform, "back");
            // The empty stateToPush means this controller is used only for its PopState method,
            // wired on the next line, so Back pops the options state.
            UIStateController state = Add<UIStateController>(back, s => s.stateToPush = "");
            EngineHost.AddPersistentListener(back.GetComponent<Button>().onClick, state, "PopState");
            // A second back button with the same key; the panel receives both buttons, and only
            // this one calls its InGameExit.
            GameObject inGameBack = TextButton("InGameBack", page.transform, "back");
            OptionsPanelController panel = Add<OptionsPanelController>(page, p =>
            {
                p.menuBackButton = back;
                p.inGameBackButton = inGameBack;
            });
            EngineHost.AddPersistentListener(inGameBack.GetComponent<Button>().onClick, panel, "InGameExit");

            BuildSoundOptions(page.transform);
            BuildGraphicsOptions(page.transform);
            BuildComfortOptions(page.transform);
            BuildControlOptions(page.transform);
            BuildDisplayOptions(page.transform);
        }

        /// <summary>The volumes, each slider bound to its settings field by name.</summary>
        private static void BuildSoundOptions(Transform page)
        {
            Transform sound = Section("Sound", page, "sound");
            foreach (string field in new[] { "globalVolume", "music", "sfxVolume", "voiceVolume" })
            {
                // The object name and key come from the field name: "globalVolume" gives the name
                // "GlobalVolume" and the key "globalvolume", and "sfxVolume" gives "SfxVolume" and
                // "sfxvolume". Renaming an entry changes all three, the settings binding included.
                GameObject slider = LabelledSlider(char.ToUpperInvariant(field[0]) + field.Substring(1), sound, field.ToLowerInvariant()).gameObject;
                // The foreach variable is fresh on each pass, so each slider's controller keeps
                // its own field name.
                Add<OptionSliderController>(slider, o => o.fieldName = field);
            }
        }

        private static void BuildGraphicsOptions(Transform page)
        {
            Transform graphics = Section("Graphics", page, "graphics");
            // Both combos are created first, then handed to the one graphics controller as ss and
            // shadows.
            ComboSliderController renderScale = Combo("RenderScale", graphics, "renderscale");
            ComboSliderController shadows = Combo("Shadows", graphics, "shadows");
            Add<OptionsGraphicsController>(graphics.gameObject, g =>
            {
                g.ss = renderScale;
                g.shadows = shadows;
            });
        }

        /// <summary>Level view or leaning with the bike (with how much), and the warnings that go with the choice.</summary>
        private static void BuildComfortOptions(Transform page)
        {
            Transform comfort = Section("Comfort", page, "comfort");
            Transform modes = NewUI("Modes", comfort).transform;
            Add<ToggleGroup>(modes.gameObject);
            Toggle level = LabelledToggle("Level", modes, "comfortlevel");
            Toggle leaning = LabelledToggle("Leaning", modes, "comfortleaning");
            // The amount slider sits in the comfort section, not under Modes, and is passed as a
            // GameObject both to the comfort panel and to the warning controller.
            Slider amount = LabelledSlider("LeaningAmount", comfort, "leaningamount");
            GameObject tip = NewUI("Tip", comfort);
            // The text component is added before LocalizedText, so the localizer finds it on the
            // same object.
            Add<TextMeshProUGUI>(tip);
            LocalizedText tipText = Add<LocalizedText>(tip);
            Add<OptionsComfortPanel>(comfort.gameObject, c =>
            {
                c.t0 = level;
                c.t1 = leaning;
                c.slider = amount.gameObject;
                c.tip = tipText;
                c.comfortMessage = "comforttip*";
            });
            GameObject warning = NewUI("Warning", comfort);
            // This label uses the legacy UnityEngine.UI.Text, not TextMeshPro like the other
            // labels of the page.
            Add<Text>(NewUI("Label", warning.transform));
            Add<ComfortWarningController>(warning, w => w.slider = amount.gameObject);
        }

        /// <summary>
        /// The control modes (lean, handlebar, gamepad) as tabs, each with its own settings; they
        /// are written to the default input the bike reads.
        /// </summary>
        private static void BuildControlOptions(Transform page)
        {
            Transform controls = Section("Controls", page, "controls");
            Transform modes = NewUI("Modes", controls).transform;
            Add<ToggleGroup>(modes.gameObject);
            // The tab order is lean, handlebar, gamepad; the dependent lists given to the
            // controller below follow the same order, index for index.
            Toggle[] tabs = { LabelledToggle("Lean", modes, "modelean"), LabelledToggle("Handlebar", modes, "modehandlebar"), LabelledToggle("Gamepad", modes, "modegamepad") };

            // what each mode shows; the sliders are bound once, so they stay out of these
            GameObject leanHelp = Label("LeanHelp", controls, "leanhelp");
            // Steering groups the chest-steering combo and the motion sickness warning under one
            // object, which is listed for the lean tab.
            GameObject steering = NewUI("Steering", controls);
            ComboSliderController chestSticks = Combo("Mode", steering.transform, "steering");
            GameObject motionSickness = Label("MotionSicknessWarning", steering.transform, "motionsickness");
            GameObject handlebarHelp = Label("HandlebarHelp", controls, "handlebarhelp");
            ComboSliderController steerMode = Combo("SteerMode", controls, "steermode");
            GameObject gamepadHelp = Label("GamepadHelp", controls, "gamepadhelp");

            // The lean and counter-steer sliders each sit in their own frame object; each frame
            // gets a CanvasGroup for the controller in its setup.
            GameObject chestFrame = NewUI("LeanFrame", controls);
            Slider leanRange = LabelledSlider("LeanRange", chestFrame.transform, "leanrange");
            GameObject counterSteerFrame = NewUI("CounterSteerFrame", controls);
            Slider counterSteerRange = LabelledSlider("CounterSteerRange", counterSteerFrame.transform, "countersteerrange");
            // Balance is handed over as chestControllerSlider.
            Slider balance = LabelledSlider("Balance", controls, "balance");

            // Throttle holds the accelerate combo, the button label, the twist tip, the
            // sensitivity slider and the display; the whole object is also given as
            // chestHandleButtons.
            Transform throttle = NewUI("Throttle", controls).transform;
            ComboSliderController accelerationHandle = Combo("Accelerate", throttle, "accelerate");
            GameObject accelerationButton = Label("AccelerateButton", throttle, "acceleratebutton");
            GameObject accelerationTip = Label("TwistTip", throttle, "twisttip");
            Slider twistSensitivity = LabelledSlider("TwistSensitivity", throttle, "twistsensitivity");
            RawImage throttleDisplay = Add<RawImage>(NewUI("ThrottleDisplay", throttle));

            Transform controllerType = NewUI("ControllerType", controls).transform;
            Add<ToggleGroup>(controllerType.gameObject);
            for (int i = 0; i < 2; i++)
            {
                // The index is copied so each lambda captures its own value: Type0 writes 0 and
                // Type1 writes 1 to the same "controllerType" field, as two radios of one group.
                int value = i;
                Add<OptionRadioController>(LabelledToggle("Type" + i, controllerType, "controllertype" + i).gameObject, r =>
                {
                    r.fieldName = "controllerType";
                    r.value = value;
                });
            }

            Add<OptionsControlModeController>(controls.gameObject, c =>
            {
                c.modeTabs = tabs;
                // Index 0 (lean) lists leanHelp and steering, 1 (handlebar) lists handlebarHelp
                // and the steer mode combo, and 2 (gamepad) lists gamepadHelp alone; a new tab
                // needs a matching entry here.
                c.dependent = new[] { Objects(leanHelp, steering), Objects(handlebarHelp, steerMode.gameObject), Objects(gamepadHelp) };
                c.chestRangeSliderSingle = leanRange;
                // The same leanRange slider fills both chestRangeSliderSingle and
                // chestRangeSlider.
                c.chestRangeSlider = leanRange;
                c.counterSteerRangeSlider = counterSteerRange;
                c.chestControllerSlider = balance;
                c.throttleSensitivitySlider = twistSensitivity;
                c.chestSticks = chestSticks;
                c.motionSicknessWarning = motionSickness;
                c.chestFrame = Add<CanvasGroup>(chestFrame);
                c.counterSteerFrame = Add<CanvasGroup>(counterSteerFrame);
                // grid comes from LeaningRangeGridTemplate, not from an object under the page.
                c.grid = LeaningRangeGridTemplate();
                c.accelerationHandleToggle = accelerationHandle;
                c.steerModeControl = steerMode;
                c.accelerationHandleTip = accelerationTip;
                c.accelerationButton = accelerationButton;
                c.chestHandleButtons = throttle.gameObject;
                c.throttleDisplay = throttleDisplay;
            });
        }

        /// <summary>What the race shows (HUD, minimap, helpers, units), forcing English, the credits and passthrough.</summary>
        private static void BuildDisplayOptions(Transform page)
        {
            Transform display = Section("Display", page, "display");
            Transform toggles = NewUI("Toggles", display).transform;
            // The order of keys fixes each toggle's index, and the fields below read t[0] to t[8]
            // in that order, so inserting a key shifts every later binding. Each key is both the
            // toggle's object name and its text key.
            string[] keys = { "hud", "minimap", "showfps", "showmph", "helmet", "pilotnames", "raceline", "turnhelper", "forceenglish" };
            Toggle[] t = new Toggle[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                t[i] = LabelledToggle(keys[i], toggles, keys[i]);
            }
            GameObject credits = TextButton("Credits", display, "credits");
            GameObject creditPanel = NewUI("CreditsPanel", display);
            Label("Text", creditPanel.transform, "creditstext");
            GameObject close = TextButton("Close", creditPanel.transform, "back");
            // Restart is a plain label, handed to the controller as restartGame.
            GameObject restart = Label("Restart", display, "restart");
            GameObject passthrough = TextButton("Passthrough", display, "passthrough");
            // The UIMRButton is added and wired in one statement, so its OnClick is the
            // Passthrough button's listener.
            EngineHost.AddPersistentListener(passthrough.GetComponent<Button>().onClick, Add<UIMRButton>(passthrough), "OnClick");

            OptionsOthersController others = Add<OptionsOthersController>(display.gameObject, o =>
            {
                o.options = toggles.gameObject;
                o.creditButton = credits;
                o.creditPanel = creditPanel;
                o.restartGame = restart;
                o.hud = t[0];
                o.minimap = t[1];
                o.showFPS = t[2];
                o.showMPH = t[3];
                o.helmet = t[4];
                o.pilotNames = t[5];
                o.raceline = t[6];
                o.turnHelper = t[7];
                o.english = t[8];
            });
            // The credits button and the panel's close button both target the same controller, one
            // calling ShowCredits and the other HideCredits.
            EngineHost.AddPersistentListener(credits.GetComponent<Button>().onClick, others, "ShowCredits");
            EngineHost.AddPersistentListener(close.GetComponent<Button>().onClick, others, "HideCredits");
        }

        /// <summary>
        /// The music (two race tracks taking turns and the menu's) on FMOD, with the mixer it also
        /// sets; the announcer's and the menus' sounds (blank placeholder clips) for the sound manager
        /// of the boot scene.
        /// </summary>
        private static void BuildSound()
        {
            // The music root is created at the scene root, and its three emitters are its
            // children.
            Transform music = New("MusicManager").transform;
            Add<MusicManager>(music.gameObject, m =>
            {
                m.mixer = EngineHost.Placeholder<AudioMixer>("Mixer");
                // The last argument true makes each emitter play on enable and stop on disable, so
                // enabling an emitter is what starts its event.
                m.music1 = Emitter("Music1", music, "event:/Music/Race 1", true);
                m.music2 = Emitter("Music2", music, "event:/Music/Race 2", true);
                m.menuEmitter = Emitter("Menu", music, "event:/Music/Menu", true);
                // All three emitters are disabled right after creation, so none starts playing on
                // its own.
                m.music1.enabled = m.music2.enabled = m.menuEmitter.enabled = false;
            });

            // A new in-memory UnityAudioAssets instance, made with CreateInstance; it is handed to
            // the sound manager found below.
            UnityAudioAssets assets = ScriptableObject.CreateInstance<UnityAudioAssets>();
            assets.announceMapping = ScriptableObject.CreateInstance<UnityAduioAnnounceMap>();
            assets.announceMapping.list = new List<UnityAduioAnnounceMap.Clips>();
            // One entry per AnnounceEvent value, its clip a placeholder named after the value; the
            // loop below does the same for SoundEvent into mapping.
            foreach (AnnounceEvent e in Enum.GetValues(typeof(AnnounceEvent)))
            {
                assets.announceMapping.list.Add(new UnityAduioAnnounceMap.Clips { type = e, clip = EngineHost.Placeholder<AudioClip>(e.ToString()) });
            }
            foreach (SoundEvent e in Enum.GetValues(typeof(SoundEvent)))
            {
                assets.mapping.Add(new UnityAudioAssets.Entry { evt = e, clip = EngineHost.Placeholder<AudioClip>(e.ToString()) });
            }
            // FindObjectOfType returns the first active UnityAudioSoundManager, and the new table
            // is set on it.
            Object.FindObjectOfType<UnityAudioSoundManager>().assets = assets;
        }

        /// <summary>An FMOD emitter of the event at path; onEnable: it plays while enabled.</summary>
        private static StudioEventEmitter Emitter(string name, Transform parent, string path, bool onEnable)
        {
            return Add<StudioEventEmitter>(New(name, parent), e =>
            {
                e.EventReference = new EventReference { Path = path };
                // With onEnable false, PlayEvent and StopEvent keep the emitter's own values.
                if (onEnable)
                {
                    e.PlayEvent = EmitterGameEvent.ObjectEnable;
                    e.StopEvent = EmitterGameEvent.ObjectDisable;
                }
            });
        }

        /// <summary>The grid that shows the leaning range while it is set (a prefab): one root a mode, no art.</summary>
        private static LeaningRangeGrid LeaningRangeGridTemplate()
        {
            // The lambda builds the grid and returns its root; the component is read back from
            // what Asset returns.
            return EngineHost.Asset(() =>
            {
                GameObject go = New("LeaningRangeGrid");
                return Add<LeaningRangeGrid>(go, g =>
                {
                    g.leanRoot = New("Lean", go.transform);
                    g.counterSteerRoot = New("CounterSteer", go.transform);
                    g.verticalRoot = New("Vertical", go.transform);
                    // grid lists the three mode roots in the order lean, counter-steer, vertical.
                    g.grid = new[] { g.leanRoot.transform, g.counterSteerRoot.transform, g.verticalRoot.transform };
                    g.headset = New("Headset", go.transform).transform;
                    // Both handlebars are named "Handlebar" but hang under different roots.
                    g.counterSteer = New("Handlebar", g.counterSteerRoot.transform).transform;
                    g.verticalHandleBar = New("Handlebar", g.verticalRoot.transform).transform;
                    // There are no lines: the field is an empty array, not null.
                    g.lines = new GameObject[0];
                }).gameObject;
            }).GetComponent<LeaningRangeGrid>();
        }

        /// <summary>
        /// The player's language, as the platform's account holds it in the profile: the game takes
        /// it up as it does when the profile loads, and the profile keeps it.
        /// </summary>
        public static void ChooseLanguage(string language)
        {
            // The profile is updated first, then the localization default, then the profile is
            // saved, so the saved profile already holds the new language.
            Globals.Profile.language = language;
            LocalizationManager.Instance.SetDefaultLanguage(language);
            Globals.Profile.Save(true);
        }

        // ---- the page's controls ----

        private static OptionsControlModeController.ObjectList Objects(params GameObject[] list)
        {
            // Copies the params array into a new list; calling Objects() with no arguments gives
            // an empty list.
            return new OptionsControlModeController.ObjectList { list = new List<GameObject>(list) };
        }

        private static Transform Section(string name, Transform parent, string key)
        {
            // Each section is a UI object with a "Title" label keyed by the section key, e.g.
            // "Sound" with key "sound".
            Transform section = NewUI(name, parent).transform;
            Label("Title", section, key);
            return section;
        }

        /// <summary>A text with its localized key (in the page's space).</summary>
        private static GameObject Label(string name, Transform parent, string key)
        {
            GameObject go = NewUI(name, parent);
            Add<TextMeshProUGUI>(go);
            Add<LocalizedText>(go, t => t.key = key);
            return go;
        }

        private static GameObject TextButton(string name, Transform parent, string key)
        {
            GameObject go = NewUI(name, parent);
            // Image, then Button, then a "Label" child with the key; the callers add the click
            // listeners.
            Add<Image>(go);
            Add<Button>(go);
            Label("Label", go.transform, key);
            return go;
        }

        private static Toggle LabelledToggle(string name, Transform parent, string key)
        {
            GameObject go = NewUI(name, parent);
            // The Toggle is added last, after its image and label child, and it is what the caller
            // gets back.
            Add<Image>(go);
            Label("Label", go.transform, key);
            return Add<Toggle>(go);
        }

        private static Slider LabelledSlider(string name, Transform parent, string key)
        {
            GameObject go = NewUI(name, parent);
            // The slider gets a label child only; no fill or handle objects are made here.
            Label("Label", go.transform, key);
            return Add<Slider>(go);
        }

        /// <summary>A choice stepped through with previous and next: its title, the value shown as "title: value".</summary>
        private static ComboSliderController Combo(string name, Transform parent, string key)
        {
            GameObject go = NewUI(name, parent);
            GameObject title = Label("Title", go.transform, key);
            TextMeshProUGUI value = Add<TextMeshProUGUI>(NewUI("Value", go.transform), t => t.text = "$: *");
            foreach (string arrow in new[] { "<", ">" })
            {
                // "<" makes "Previous" and ">" makes "Next"; each is a button whose label shows
                // the arrow itself, and no click listeners are added here.
                GameObject button = NewUI(arrow == "<" ? "Previous" : "Next", go.transform);
                Add<Image>(button);
                Add<Button>(button);
                Add<TextMeshProUGUI>(NewUI("Label", button.transform), t => t.text = arrow);
            }
            return Add<ComboSliderController>(go, c =>
            {
                // labelTemplate is the title's text component, read back from the Label object.
                c.labelTemplate = title.GetComponent<TextMeshProUGUI>();
                c.valueLabel = value;
            });
        }
    }
}
