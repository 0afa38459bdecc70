using System.Collections.Generic;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;
using VRacer.GameLogic;
using VRacer.UI.View;
using Object = UnityEngine.Object;

namespace VRacerStart
{
    /// <summary>
    /// The career: its championships (Settings/Career.json, with their blank art: badge, images
    /// and cup), the page listing them (ui state career: UICareerSelector), the map of the chosen
    /// championship's events (career.selectevent: UICareerTrackSelector with its event buttons,
    /// links, goals, progress and play button), the podium's next event button and the career
    /// shown on the profile page (ProfileCareerDisplay).
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>A championship of the build settings, with blank art in place of its textures and cup.</summary>
        private static CareerGraph Career(string path)
        {
            CareerGraph career = Load<CareerGraph>(path);
            career.badge = new Texture2D(8, 8);
            career.image = new Texture2D(8, 8);
            career.cupImage = new Texture2D(8, 8);
            career.cupPrefab = EngineHost.Asset(() => Add<MeshRenderer>(New("Cup"), r => r.sharedMaterial = Blank("Cup")).gameObject).transform;
            return career;
        }

        /// <summary>
        /// The modes' managers, in the boot scene: the weekly challenge's (after the leaderboards,
        /// which it spawns its own from), the debug manager, whose switch that unlocks every
        /// career event (off) the championships read, unless the scene has it, and the buttons'
        /// input outside VR (mine attack's machine gun reads the fire button).
        /// </summary>
        private static void BuildModes()
        {
            if (Object.FindObjectOfType<DebugManager>() == null)
            {
                Add<DebugManager>(New("DebugManager"));
            }
            Add<WeeklyChallengeManager>(New("WeeklyChallengeManager"));
        }

        /// <summary>The modes' menu pages: the career, the weekly challenge, training.</summary>
        private static void BuildModePages(Transform states, UICoreController core)
        {
            BuildCareer(states, core);
            BuildWeekly(states, core);
            BuildTraining(states, core);
        }

        /// <summary>The modes' parts in the race, beside the bike: mine attack's and training's.</summary>
        private static void BuildModeStates()
        {
            BuildMineAttack();
            BuildInGameTraining();
        }

        private static void BuildCareer(Transform states, UICoreController core)
        {
            GameObject list = NewUI("Career", states);
            Add<StateActivated>(list, s => s.statePattern = new ListeningToStates { states = "career", searchPattern = StateSearchPattern.OnlyThisState });
            Add<Canvas>(list);
            Add<GraphicRaycaster>(list);
            BackButton(list.transform, core, "BackButton");
            Add<GameTypeState>(list, s => s.mapping = new[] { new GameTypeState.StateToGameType { state = "career", type = GameType.Career } });
            Add<UICareerSelector>(list, s => s.careerToggle = CareerToggleTemplate());

            GameObject page = Page("CareerEvents", states, "selectevent", StateSearchPattern.OnlyThisState);
            Add<LocalizedSpace>(page, s => s.space = "career");
            GameObject map = NewUI("Map", page.transform);
            Add<ToggleGroup>(map);
            BackButton(page.transform, core, "BackButton");
            Button play = MenuButton(page.transform, "Play", core, "TryPlay");
            GameObject goals = NewUI("Goals", page.transform);
            Add<UICareerTrackSelector>(page, s =>
            {
                s.container = map.transform;
                s.startFrame = NewUI("Start", page.transform).GetComponent<RectTransform>();
                s.progressFrame = NewUI("ProgressFrame", page.transform).GetComponent<RectTransform>();
                s.button = CareerEventTemplate();
                s.link = EngineHost.Asset(() => Add<Image>(NewUI("Link", null)).gameObject).GetComponent<RectTransform>();
                s.careerProgress = EngineHost.Asset(() =>
                {
                    GameObject go = NewUI("Progress", null);
                    Add<UICareerProgressSummary>(go, p => p.score = Add<TextMeshProUGUI>(go));
                    return go;
                }).GetComponent<RectTransform>();
                s.playCareerButton = play.gameObject;
                s.modeLabel = Add<TextMeshProUGUI>(NewUI("Mode", page.transform));
                s.trackLabel = Add<TextMeshProUGUI>(NewUI("Track", page.transform));
                s.nodeDesc = Add<TextMeshProUGUI>(NewUI("Desc", page.transform));
                s.challengeRecap = Add<UIChallengeRecap>(goals, c =>
                {
                    c.challenges = new[] { Score(goals.transform, "Gold"), Score(goals.transform, "Silver"), Score(goals.transform, "Bronze") };
                    c.playerScore = Score(goals.transform, "You");
                    c.playerScoreContainer = c.playerScore.gameObject;
                    c.reward = Add<TextMeshProUGUI>(NewUI("Reward", goals.transform));
                    Add<LocalizedText>(c.reward.gameObject, t => t.key = "reward");
                    c.medalIcons = new Sprite[3];
                });
            });
            BuildCareerProgress(page.transform);

            // after a career race, the podium's last step offers the event it opened
            GameObject next = NewUI("NextEvent", states);
            Add<StateActivated>(next, s => s.statePattern = new ListeningToStates { states = "replay", searchPattern = StateSearchPattern.OnlyThisState });
            Add<Canvas>(next);
            Add<GraphicRaycaster>(next);
            MenuButton(next.transform, "Next event", Add<UICareerNextEventButton>(next), "OnClick");

            BuildProfileCareer(states);
        }

        /// <summary>The championship on the profile page: its title and badge, its cup, branch stars and trophies (helmets), shown as holograms until won.</summary>
        private static void BuildProfileCareer(Transform states)
        {
            GameObject go = NewUI("ProfileCareer", states);
            Add<StateActivated>(go, s => s.statePattern = new ListeningToStates { states = "profile", searchPattern = StateSearchPattern.OnlyThisState });
            Add<Canvas>(go);
            Transform helmets = New("Trophies", go.transform).transform;
            foreach (string kind in new[] { "Bronze", "Silver", "Gold" })
            {
                Add<MeshRenderer>(New(kind, helmets), r => r.sharedMaterial = Blank("Helmet"));
            }
            Add<ProfileCareerDisplay>(go, d =>
            {
                d.careerId = 0;
                d.hologram = Blank("Hologram");
                d.depthOnly = Blank("DepthOnly");
                d.cupHolder = New("Cup", go.transform).transform;
                d.starRoot = Add<ArrayDuplicator>(New("Stars", go.transform), a => a.item = EngineHost.Asset(() => Add<MeshRenderer>(New("Star"), r => r.sharedMaterial = Blank("Star")).gameObject).transform);
                d.helmetRoot = helmets;
                d.title = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                d.badge = Add<RawImage>(NewUI("Badge", go.transform));
            });
        }

        /// <summary>A championship of the list (a prefab): a button with its image, name and description, its rank lock, purchase lock and progress tip.</summary>
        private static UICareerToggle CareerToggleTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Championship", null);
                Add<Image>(go);
                Add<Button>(go);
                GameObject lockByRank = NewUI("Lock", go.transform);
                Add<LockByRank>(lockByRank);
                TextMeshProUGUI rank = Add<TextMeshProUGUI>(NewUI("Rank", lockByRank.transform));
                Add<RankDisplay>(rank.gameObject, r => r.label = rank);
                GameObject iapLock = NewUI("NotBought", go.transform);
                GameObject soon = NewUI("ComingSoon", go.transform);
                soon.SetActive(false);
                return Add<UICareerToggle>(go, t =>
                {
                    t.lockRank = lockByRank.GetComponent<LockByRank>();
                    t.iapLock = iapLock;
                    t.lockerTip = Add<TextMeshProUGUI>(NewUI("Tip", iapLock.transform));
                    t.progressTip = Add<TextMeshProUGUI>(NewUI("Progress", lockByRank.transform), p => p.text = "career.locked progress");
                    t.placeHolder = Add<UIButtonPlaceHolders>(go, p =>
                    {
                        p.title = CareerText(go.transform, "Title");
                        p.desc = CareerText(go.transform, "Desc");
                        p.img = Add<RawImage>(NewUI("Image", go.transform));
                        p.comingSoon = soon;
                    });
                }).gameObject;
            }).GetComponent<UICareerToggle>();
        }

        private static LocalizedText CareerText(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            Add<TextMeshProUGUI>(go);
            return Add<LocalizedText>(go, t => t.space = "career");
        }

        /// <summary>An event of the map (a prefab): a toggle with its background, mode icon, medal, selection glow, purchase lock and branch star.</summary>
        private static UICareerChallengeToggle CareerEventTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Event", null);
                Image background = Add<Image>(go);
                Add<Toggle>(go);
                Add<UIFxScale>(go, f =>
                {
                    f.hover = new GameObject[0];
                    f.press = new GameObject[0];
                    f.hideOnSmallButtons = new GameObject[0];
                });
                return Add<UICareerChallengeToggle>(go, t =>
                {
                    t.selected = Add<Image>(NewUI("Selected", go.transform));
                    t.bg = new[] { background };
                    t.swappable = new[] { background };
                    t.icon = Add<Image>(NewUI("Mode", go.transform));
                    t.iapLock = Add<Image>(NewUI("NotBought", go.transform));
                    t.subBranch = Add<Image>(NewUI("Star", go.transform));
                    t.subBranchComplete = Add<Image>(NewUI("StarWon", go.transform));
                    t.medalDisplay = Add<Image>(NewUI("Medal", go.transform));
                    t.medalColor = new[] { new Color(0.8f, 0.5f, 0.2f), Color.gray, Color.yellow };
                    t.gameMode = new Sprite[4];
                }).gameObject;
            }).GetComponent<UICareerChallengeToggle>();
        }

        /// <summary>A tooltip (a prefab): a popup showing only its text; its buttons stay hidden.</summary>
        private static UIPopupController TooltipTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Tooltip", null);
                Add<Canvas>(go);
                return Add<UIPopupController>(go, p =>
                {
                    p.title = PopupText(go.transform, "Title");
                    p.content = PopupText(go.transform, "Text");
                    p.okButton = PopupButton(go.transform, "OK");
                    p.cancelButton = PopupButton(go.transform, "Cancel");
                    p.okButton.gameObject.SetActive(false);
                    p.cancelButton.gameObject.SetActive(false);
                }).gameObject;
            }).GetComponent<UIPopupController>();
        }

        /// <summary>The championship's progress: medals by kind with their points, the branch stars, the final cup and the trophies to reach.</summary>
        private static void BuildCareerProgress(Transform parent)
        {
            GameObject go = NewUI("Medals", parent);
            GameObject trophy = NewUI("Trophy", go.transform);
            Add<UICareerProgressDetails>(go, d =>
            {
                d.medalCount = new TextMeshProUGUI[3];
                d.medalSubTotal = new TextMeshProUGUI[3];
                d.trophies = new Image[3];
                string[] kinds = { "Bronze", "Silver", "Gold" };
                for (int i = 0; i < 3; i++)
                {
                    d.medalCount[i] = Add<TextMeshProUGUI>(NewUI(kinds[i], go.transform));
                    d.medalSubTotal[i] = Add<TextMeshProUGUI>(NewUI(kinds[i] + "Points", go.transform));
                    d.trophies[i] = Add<Image>(NewUI(kinds[i] + "Trophy", trophy.transform));
                }
                d.medalTotal = Add<TextMeshProUGUI>(NewUI("Total", go.transform));
                d.globalInstructions = Add<TextMeshProUGUI>(NewUI("Unlock", go.transform));
                d.star = Add<Image>(NewUI("Star", go.transform));
                d.starsInstructions = NewUI("StarsTip", go.transform);
                d.cupInstructions = NewUI("CupTip", go.transform);
                d.cupImage = Add<RawImage>(NewUI("Cup", go.transform));
                GameObject tip = NewUI("TrophyTip", trophy.transform);
                d.trophyInstructions = Add<TextMeshProUGUI>(tip);
                Add<LocalizedText>(tip, t => t.key = "trophy tip");
                d.trophyProgress = Add<Image>(NewUI("Bar", NewUI("TrophyProgress", trophy.transform).transform));
            });
        }
    }
}
