/*
 * Builds the post-race podium: the profile room, the podium UI, the win and lose pilot displays,
 * and the PodiumController. The room sits at the scene root. The podium UI is active in the podium
 * state and its children. The controller receives every step screen as a field. Each step screen
 * (results, XP, unlocks, cup, achievements, rank, reward) is built by EngineHost.Asset from a
 * lambda with a null parent and handed over, so none is placed under the container here. Two
 * button rows at the end drive the flow: Next calls the controller's Next, and in the replay state
 * Menu pushes "backtomenu".
 */
using System.Collections.Generic;
using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The podium after a race (ui state podium and its steps): PodiumController shows the results,
    /// the XP and credits, the unlocks, the achievements, the cup and the reward one after the
    /// other as the player presses next, with the win or lose podium; then the replay step, from
    /// which the player goes back to the menu.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildPodium(Transform states)
        {
            // the profile room, the hangar's look: it is upgraded at ranks 5 and 10
            GameObject room = New("ProfileRoom");
            // The walls get a new material on the "Unlit/Color" shader; this renderer is the only
            // entry of _targets.
            Renderer walls = Add<MeshRenderer>(New("Walls", room.transform), r => r.sharedMaterial = new Material(Shader.Find("Unlit/Color")));
            Add<Meltetor.ProfileRoomController>(room, c =>
            {
                // Set writes the controller's fields by the names _targets and _settings.
                Set(c, "_targets", new List<Renderer> { walls });
                List<Meltetor.ProfileRoomController.Settings> looks = new List<Meltetor.ProfileRoomController.Settings>();
                // One look per rank 0, 5 and 10, each with a blank 8×8 texture as its thumbnail
                // and one new unlit material.
                foreach (int rank in new[] { 0, 5, 10 })
                {
                    looks.Add(new Meltetor.ProfileRoomController.Settings { rank = rank, thumbnail = new Texture2D(8, 8), materials = new List<Material> { new Material(Shader.Find("Unlit/Color")) } });
                }
                Set(c, "_settings", looks);
            });

            // The page goes under states, unlike the room, which is created at the scene root.
            GameObject page = NewUI("Podium", states);
            // on the activator's update: its controller enters a step as it turns on (the replay, for a race without results)
            Add<StateActivated>(page, s =>
            {
                s.statePattern = new ListeningToStates { states = "podium", searchPattern = StateSearchPattern.StateAndChildren };
                s.activateOnLateUpdate = true;
            });
            // Canvas and GraphicRaycaster make the page its own canvas that takes clicks.
            Add<Canvas>(page);
            Add<GraphicRaycaster>(page);
            Transform container = NewUI("Container", page.transform).transform;

            // Win and lose are created with New's last argument false; each carries a
            // PlayableAnimation, which the controller receives as win and lose.
            GameObject win = New("Win", page.transform, false);
            Add<PlayableAnimation>(win);
            Add<PodiumAnimationController>(win, a =>
            {
                // The arrays are sized 3 and filled at the same index, so Pilot1 pairs with Name1;
                // pilotNames stays three nulls.
                a.objectToShowOnWin = new GameObject[0];
                a.pilots = new BikeFade[3];
                a.pilotNames = new string[3];
                a.nameDisplay = new TextMeshPro[3];
                for (int i = 0; i < 3; i++)
                {
                    a.pilots[i] = Pilot("Pilot" + (i + 1), win.transform);
                    a.nameDisplay[i] = Add<TextMeshPro>(New("Name" + (i + 1), win.transform));
                }
            });
            GameObject lose = New("Lose", page.transform, false);
            Add<PlayableAnimation>(lose);
            // The lose side has a single pilot, with a UIAnimatedPilotDisplay on it.
            Add<UIAnimatedPilotDisplay>(Pilot("Pilot", lose.transform).gameObject);

            PodiumController podium = Add<PodiumController>(page, p =>
            {
                p.container = container;
                p.resultScreen = ResultScreen();
                p.xpController = XpScreen();
                // Every unlock screen gets UnlockScreen's label, rotater and root, then its own
                // setup adds its parts; the track toggle goes under root.
                p.unlockTrack = UnlockScreen<UIResult_Unlock_Track>("UnlockTrack", u => u.toggle = TrackToggleTemplate(u.root));
                p.unlockMode = UnlockScreen<UIResult_Unlock_Mode>("UnlockMode", u =>
                {
                    u.button = NavButtonTemplate();
                    u.buttonPosition = u.root;
                    // The mode unlock's label gets a fixed localized key on top of its text.
                    Add<LocalizedText>(u.label.gameObject, t => t.key = "messages.new unlock Mode");
                });
                // For the engine unlock, button and buttonPosition are both the root.
                p.unlockEngine = UnlockScreen<UIResult_Unlock_Engine>("UnlockEngine", u => u.button = u.buttonPosition = u.root);
                p.unlockLobby = UnlockScreen<Meltetor.UIResult_Unlock_Lobby>("UnlockLobby", u => u.img = Add<RawImage>(NewUI("Image", u.transform)));
                p.cupController = UnlockScreen<UIResult_CareerCup>("Cup", c =>
                {
                    c.badge = Add<RawImage>(NewUI("Badge", c.transform));
                    // The trophies are listed in the order bronze, silver, gold.
                    c.trophies = new[] { CupPrize("BronzeTrophy"), CupPrize("SilverTrophy"), CupPrize("GoldTrophy") };
                    c.star = CupPrize("BranchStar");
                });
                p.completeAchievement = EngineHost.Asset(() => Add<UIResult_Achievements>(NewUI("Achievement", null), a =>
                {
                    a.hook = NewUI("Hook", a.transform).transform;
                    a.template = AchievementTemplate();
                }).gameObject).GetComponent<UIResult_Achievements>();
                // rankUpgrade receives the asset's GameObject itself; the RankDisplay's label is
                // the text on its own object.
                p.rankUpgrade = EngineHost.Asset(() =>
                {
                    GameObject go = NewUI("NewRank", null);
                    TextMeshProUGUI label = Add<TextMeshProUGUI>(NewUI("Rank", go.transform));
                    Add<RankDisplay>(label.gameObject, r => r.label = label);
                    return go;
                });
                p.reward = RewardScreen();
                p.win = win.GetComponent<PlayableAnimation>();
                p.lose = lose.GetComponent<PlayableAnimation>();
                p.neonColors = ScriptableObject.CreateInstance<NeonMaterialColors>();
                // Six bike colors, in the order cyan, magenta, yellow, green, red, blue.
                p.neonColors.bike = new[] { Color.cyan, Color.magenta, Color.yellow, Color.green, Color.red, Color.blue };
            });
            GameObject next = NewUI("NextStep", page.transform);
            // NextStep listens to "replay,photomode" with AllButThisState; its button calls the
            // controller's Next.
            Add<StateActivated>(next, s => s.statePattern = new ListeningToStates { states = "replay,photomode", searchPattern = StateSearchPattern.AllButThisState });
            MenuButton(next.transform, "Next", podium, "Next");
            GameObject back = NewUI("ReplayStep", page.transform);
            // ReplayStep listens to the exact replay state only; its Menu button pushes
            // "backtomenu".
            Add<StateActivated>(back, s => s.statePattern = new ListeningToStates { states = "replay", searchPattern = StateSearchPattern.OnlyThisState });
            UIStateController toMenu = Add<UIStateController>(back, s => s.stateToPush = "backtomenu");
            MenuButton(back.transform, "Menu", toMenu, "PushState");
        }

        /// <summary>A rider on the podium: a bike whose model is made from its skin.</summary>
        private static BikeFade Pilot(string name, Transform parent)
        {
            GameObject go = New(name, parent);
            Transform model = New("Model3D", go.transform).transform;
            // The livery generator sits on the pilot root, while the model goes to the Model3D
            // child, given as model3D.
            Add<Livery.BikeLiveryGenerator>(go);
            return Add<BikeFade>(go, f =>
            {
                f.model3D = model;
                f.useFade = false;
            });
        }

        /// <summary>The results (a prefab): the player's time or score and best, the medal, the goals of the challenge and the race's leaderboard.</summary>
        private static GameObject ResultScreen()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Results", null);
                // Best holds the personal best line and the new best text.
                Transform best = NewUI("Best", go.transform).transform;
                Add<UIResultController>(go, r =>
                {
                    r.yourScoreTitle = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                    r.yourScore = Score(go.transform, "Score");
                    r.yourHighScore = Score(best, "PersonalBest");
                    r.newHighScore = Add<TextMeshProUGUI>(NewUI("NewBest", best), t => t.text = "New personal best");
                    // Three medal sprite slots, left null here.
                    r.medalIcons = new Sprite[3];
                    r.medalAnchor = NewUI("Medal", go.transform).transform;
                    // The medal template has one object each for gold, silver and bronze.
                    r.medalPrefab = EngineHost.Asset(() => Add<Medal>(NewUI("Medal", null), m =>
                    {
                        m.gold = new List<GameObject> { NewUI("Gold", m.transform) };
                        m.silver = new List<GameObject> { NewUI("Silver", m.transform) };
                        m.bronze = new List<GameObject> { NewUI("Bronze", m.transform) };
                    }).gameObject).GetComponent<Medal>();
                    r.hideDuringResults = new GameObject[0];
                    GameObject recap = NewUI("Goals", go.transform);
                    // the goals alone: the results controller shows them (Init), not the player's line
                    r.challengeRecap = Add<UIChallengeRecap>(recap, c => c.challenges = new[] { Score(recap.transform, "Gold"), Score(recap.transform, "Silver"), Score(recap.transform, "Bronze") });
                });
                // the race's riders by time or score
                GameObject board = NewUI("Leaderboard", go.transform);
                // The leaderboard has its own Canvas; Board fills it with the entry template
                // before UIResultsLeaderBoard is added.
                Add<Canvas>(board);
                Board(board, LeaderboardEntryTemplate());
                Add<UIResultsLeaderBoard>(board);
                return go;
            });
        }

        /// <summary>The XP and credits won (a prefab), the total XP and the next rank.</summary>
        private static GameObject XpScreen()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("XP", null);
                Add<UIResult_XP_Controller>(go, x =>
                {
                    // Four score lines under the XP screen, each titled by its name: XPWon,
                    // CreditsWon, TotalXP, NextRankXP.
                    x.earnedXp = Score(go.transform, "XPWon");
                    x.credit = Score(go.transform, "CreditsWon");
                    x.totalXp = Score(go.transform, "TotalXP");
                    x.nextRankXp = Score(go.transform, "NextRankXP");
                    TextMeshProUGUI rank = Add<TextMeshProUGUI>(NewUI("NextRank", go.transform));
                    x.nextRankDisplay = Add<RankDisplay>(rank.gameObject, r => r.label = rank);
                    x.xpBar = Add<Image>(NewUI("XPBar", go.transform));
                });
                return go;
            });
        }

        /// <summary>The reward (a prefab): three buttons, each hiding a prize (credits, a decal or a multiplier).</summary>
        private static GameObject RewardScreen()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Reward", null);
                UIResults_Reward reward = Add<UIResults_Reward>(go, r =>
                {
                    // One object for each outcome: missed, decal, multiplier and cash, each with
                    // its own display parts.
                    r.missed = NewUI("Missed", go.transform).transform;
                    r.decal = NewUI("Decal", go.transform).transform;
                    r.decalImage = Add<RawImage>(r.decal.gameObject);
                    r.multiplierPanel = NewUI("Multiplier", go.transform).transform;
                    r.multiplierValue = Add<TextMeshProUGUI>(NewUI("Value", r.multiplierPanel));
                    GameObject type = NewUI("Type", r.multiplierPanel);
                    Add<TextMeshProUGUI>(type);
                    r.multiplierType = Add<LocalizedText>(type);
                    r.cash = NewUI("Cash", go.transform).transform;
                    r.cashAmount = Add<TextMeshProUGUI>(NewUI("Amount", r.cash));
                });
                // The buttons are made after the component exists because each click targets its
                // Choice method, with index 0, 1 or 2; Prize2, for example, calls Choice with 1.
                reward.buttons = new[] { MenuButton(go.transform, "Prize1", reward, "Choice", 0), MenuButton(go.transform, "Prize2", reward, "Choice", 1), MenuButton(go.transform, "Prize3", reward, "Choice", 2) };
                return go;
            });
        }

        /// <summary>An unlock screen (a prefab): its label and the turning model.</summary>
        private static T UnlockScreen<T>(string name, System.Action<T> setup) where T : UIResult_Unlock_Base
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI(name, null);
                // setup runs last inside the lambda, so it can use label, rotater and root; root
                // sits under rotater.
                return Add<T>(go, u =>
                {
                    u.label = Add<TextMeshProUGUI>(NewUI("Label", go.transform));
                    u.rotater = NewUI("Rotater", go.transform).transform;
                    u.root = NewUI("Root", u.rotater).transform;
                    setup(u);
                }).gameObject;
            }).GetComponent<T>();
        }

        /// <summary>A trophy or star the cup shows (a prefab): its name.</summary>
        private static GameObject CupPrize(string name)
        {
            // The prize is only a text object whose name and text are the same, e.g. "GoldTrophy".
            return EngineHost.Asset(() => Add<TextMeshProUGUI>(NewUI(name, null), t => t.text = name).gameObject);
        }

        /// <summary>An achievement's line (a prefab): title, description, level, credits, score and progress.</summary>
        private static AchievementController AchievementTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Achievement", null);
                return Add<AchievementController>(go, a =>
                {
                    a.title = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                    a.desc = Add<TextMeshProUGUI>(NewUI("Desc", go.transform));
                    a.level = Add<TextMeshProUGUI>(NewUI("Level", go.transform));
                    a.credits = Add<TextMeshProUGUI>(NewUI("Credits", go.transform));
                    a.score = Add<TextMeshProUGUI>(NewUI("Score", go.transform));
                    a.progress = Add<Image>(NewUI("Progress", go.transform));
                }).gameObject;
            }).GetComponent<AchievementController>();
        }

        /// <summary>A score line: its title and its value (a time or points), with its icon.</summary>
        private static ScoreDisplay Score(Transform parent, string name)
        {
            GameObject go = NewUI(name, parent);
            return Add<ScoreDisplay>(go, s =>
            {
                // The title text is the line's name, e.g. Score(go.transform, "TotalXP") shows
                // "TotalXP".
                s.titleLabel = Add<TextMeshProUGUI>(NewUI("Title", go.transform), t => t.text = name);
                s.valueLabel = Add<TextMeshProUGUI>(NewUI("Value", go.transform));
                s.icon = Add<Image>(NewUI("Icon", go.transform));
            });
        }
    }
}
