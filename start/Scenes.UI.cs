using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The UI scene: the hangar, the cubemap renderer, and the menu root (UICoreController) with
    /// its main panel and the "ui" state listeners: the splash and the main menu (selectmode).
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildUI()
        {
            // SceneLoader looks for the UIRootPosition named Hangar; it starts switched off
            GameObject hangar = New("Hangar", null, false);
            Add<UIRootPosition>(hangar);

            // SceneLoader and UICoreController render the hangar to a cubemap
            GameObject cubemap = New("RenderToCubemap");
            Camera cubemapCamera = Add<Camera>(New("CubemapCamera", cubemap.transform));
            cubemapCamera.enabled = false;
            Add<RenderToCubemap>(cubemap, r =>
            {
                r.renderCamera = cubemapCamera;
                r.material = new Material(Shader.Find("Unlit/Texture"));
            });

            // the menu root; its pages follow the "ui" state machine: the splash, then the menu
            // panel (every "main" state) with the main menu's buttons (selectmode)
            GameObject ui = New("UI");
            Add<UIMessageAnchor>(New("MessageAnchor", ui.transform), a => a.canvasToFade = new List<CanvasGroup>());
            GameObject states = New("States", ui.transform);
            Add<StateListenerActivator>(states, a => a.stateMachine = "ui");
            BuildSplash(states.transform);
            UIMainPanelController panel = BuildMainPanel(states.transform);
            BuildSelectMode(states.transform);
            BuildOptions(states.transform);
            UICoreController core = Add<UICoreController>(ui, c => c.mainPanel = panel);
            // before the race pages' return to the menu (BackToMenu), which reaches them from its own state
            BuildModePages(states.transform, core);
            BuildRacePages(states.transform, core);
            BuildGarage(states.transform, panel);
            BuildProfile(states.transform, panel);
            BuildRigPages(states.transform);
            BuildTrackEditor(states.transform);
            BuildCustomTracks(states.transform, core);
            BuildReplayPages(states.transform, core);
            BuildMultiplayer(states.transform, core);
            BuildRoom(states.transform);
        }

        /// <summary>The menu panel, shown in the "main" states: a canvas with the title, the player's name and the lists the pages fill.</summary>
        private static UIMainPanelController BuildMainPanel(Transform parent)
        {
            GameObject go = NewUI("MainPanel", parent);
            // the room's page (join) shows its track list on it too
            Add<StateActivated>(go, s => s.statePattern = new ListeningToStates { states = "main,join", searchPattern = StateSearchPattern.StateAndChildren });
            Add<Canvas>(go);
            Add<GraphicRaycaster>(go);
            Add<CanvasGroup>(go);

            GameObject title = NewUI("Title", go.transform);
            Add<TextMeshProUGUI>(title);
            LocalizedText titleText = Add<LocalizedText>(title, t => t.space = "menutitle");

            TextMeshProUGUI nickname = Add<TextMeshProUGUI>(NewUI("Nickname", go.transform));
            TextMeshProUGUI warning = Add<TextMeshProUGUI>(NewUI("Warning", go.transform));
            Transform tabs = NewUI("Tabs", go.transform).transform;
            Add<ToggleGroup>(tabs.gameObject);
            Transform list = NewUI("List", go.transform).transform;
            Add<ToggleGroup>(list.gameObject);
            Transform listScroll = NewUI("ListScroll", go.transform).transform;
            Add<ScrollRect>(listScroll.gameObject);
            Transform listScrollContent = NewUI("Content", listScroll).transform;
            Add<ToggleGroup>(listScrollContent.gameObject);
            Transform nav = NewUI("Nav", go.transform).transform;
            GameObject tabBackground = NewUI("TabBackground", go.transform);

            return Add<UIMainPanelController>(go, p =>
            {
                p.title = titleText;
                p.nickname = nickname;
                p.warningMessage = warning;
                p.tabs = tabs;
                p.list = list;
                p.listScroll = listScroll;
                p.listScrollContent = listScrollContent;
                p.nav = nav;
                p.tabBackground = tabBackground;
                p.navButtonTemplate = NavButtonTemplate();
                p.tabTemplate = TabTemplate();
            });
        }

        /// <summary>
        /// The main menu's button (a prefab): a button that pushes its UIStateController's state
        /// when clicked, with its localized title and description and its rank lock.
        /// </summary>
        private static Transform NavButtonTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("NavButton", null);
                Add<Image>(go);
                Button button = Add<Button>(go);
                UIStateController state = Add<UIStateController>(go, s => s.stateMachine = "ui");
                EngineHost.AddPersistentListener(button.onClick, state, "PushState");

                GameObject title = NewUI("Title", go.transform);
                Add<TextMeshProUGUI>(title);
                LocalizedText titleText = Add<LocalizedText>(title, t => t.space = "menu");
                GameObject desc = NewUI("Desc", go.transform);
                Add<TextMeshProUGUI>(desc);
                LocalizedText descText = Add<LocalizedText>(desc, t => t.space = "menu");

                // shown on a button not playable yet (coming soon)
                GameObject soon = NewUI("ComingSoon", go.transform);
                soon.SetActive(false);
                Add<UIButtonPlaceHolders>(go, p =>
                {
                    p.title = titleText;
                    p.desc = descText;
                    p.comingSoon = soon;
                });

                // the rank lock: it greys the button out below the rank its state unlocks at
                GameObject lockByRank = Overlay("Lock", go.transform);
                Persistent(Add<Button>(lockByRank), Add<LockByRank>(lockByRank), "OnClick");
                GameObject rank = NewUI("Rank", lockByRank.transform);
                TextMeshProUGUI rankLabel = Add<TextMeshProUGUI>(rank);
                Add<RankDisplay>(rank, r => r.label = rankLabel);
                return go;
            }).transform;
        }

        /// <summary>A tab of the menu panel (a prefab): a toggle with its localized label.</summary>
        private static Toggle TabTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Tab", null);
                Add<Image>(go);
                Add<Toggle>(go);
                Add<RadioToggle>(go);
                GameObject label = NewUI("Label", go.transform);
                Add<TextMeshProUGUI>(label);
                Add<LocalizedText>(label, t => t.space = "tab");
                return go;
            }).GetComponent<Toggle>();
        }

        /// <summary>The splash: the intro timeline plays (and holds) until the profile is loaded, then the main menu opens.</summary>
        private static void BuildSplash(Transform parent)
        {
            GameObject splash = New("Splash", parent);
            Add<StateActivated>(splash, s => s.statePattern = new ListeningToStates { states = "splash", searchPattern = StateSearchPattern.OnlyThisState });

            GameObject intro = New("Intro", splash.transform);
            Add<PlayableDirector>(intro);
            PlayableAnimation anim = Add<PlayableAnimation>(intro);

            Add<UITimelineStateController>(splash, t => t.anim = anim);
            Add<SplashScreenState>(splash);
        }

        /// <summary>The main menu: its buttons (UINavController) from Settings/MainMenu.json.</summary>
        private static void BuildSelectMode(Transform parent)
        {
            GameObject page = New("SelectMode", parent);
            Add<StateActivated>(page, s => s.statePattern = new ListeningToStates { states = "selectmode", searchPattern = StateSearchPattern.OnlyThisState });
            Add<UINavController>(page, n => n.buttons = JsonUtility.FromJson<MainMenuSettings>(Load<TextAsset>("Settings/MainMenu").text).buttons);

            // the exit: it saves the profile and asks; yes quits through the game state exit
            GameObject exit = NewUI("ExitGame", page.transform);
            Add<Canvas>(exit);
            Add<GraphicRaycaster>(exit);
            Localized(MenuButton(exit.transform, "Exit", Add<UIExitGameButton>(exit), "ExitGame"), null, "EXIT GAME");
        }

        [System.Serializable]
        private class MainMenuSettings
        {
            public List<ButtonDefinition> buttons;
        }

        private static GameObject NewUI(string name, Transform parent)
        {
            GameObject go = New(name, parent);
            Add<RectTransform>(go);
            return go;
        }

        /// <summary>An image stretched over its parent, drawn over it: it takes the clicks on it (a lock).</summary>
        private static GameObject Overlay(string name, Transform parent)
        {
            GameObject go = NewUI(name, parent);
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            Add<Image>(go);
            return go;
        }
    }
}
