/*
 * Builds the profile menu, its achievements and leaderboards panels, the bank readout on the main
 * panel, and the career display, which gets a cup prefab for any career that lacks one.
 * BuildProfile creates the objects first and then hands them to ProfileState, AchievementState and
 * the leaderboard controllers in setup lambdas, so each reference exists before it is assigned.
 * The save point list and the achievement list are built separately as assets for other code to
 * take. The achievement list is loaded from Settings and its entries are replaced with eight kinds
 * loaded one by one.
 */
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The profile (ui state profile): ProfileState with its tabs, the overview (name, rank, XP,
    /// the stats of the race history, the career, the profile room's next look, clearing the
    /// profile), the achievements (AchievementState) and the XP leaderboard; the credits the player
    /// holds on the menu panel (BankDisplay); the leaderboards' lists; the achievements of the
    /// build settings; the save points' list the player restores one from.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildProfile(Transform states, UIMainPanelController panel)
        {
            GameObject bank = NewUI("Bank", panel.transform);
            // The credits label is a TextMeshProUGUI added to the Bank object itself, so the
            // display and its text share one GameObject.
            Add<BankDisplay>(bank, b => b.label = Add<TextMeshProUGUI>(bank));

            // outside VR the buttons the profile's clearing holds (fire and energy) are the VR ones the bike's default input reads
            Add<NewDummyInput>(New("DummyInput"), d =>
            {
                // Each action of the dummy input maps to a one-button list of VR controller
                // buttons: left index trigger for fire, left hand trigger for energy, Start for
                // pause.
                d.fire = new List<VRInput.Button> { VRInput.Button.LIndexTrigger };
                d.energy = new List<VRInput.Button> { VRInput.Button.LHandTrigger };
                d.pause = new List<VRInput.Button> { VRInput.Button.Start };
            });

            // OnlyThisState makes the page active only in the "profile" state itself, not in its
            // children.
            GameObject page = Page("Profile", states, "profile", StateSearchPattern.OnlyThisState);
            GameObject overview = NewUI("Overview", page.transform);
            GameObject achievements = NewUI("Achievements", page.transform);
            GameObject leaderboards = NewUI("Leaderboards", page.transform);
            // Only the overview panel starts active; achievements and leaderboards stay hidden
            // until switched on.
            achievements.SetActive(false);
            leaderboards.SetActive(false);
            Transform detail = NewUI("Stats", overview.transform).transform;
            // The three stat texts are created in this order under Stats, and the Stats transform
            // is handed to ProfileState as its detail.
            foreach (string name in new[] { "Races", "Combat", "Livery" })
            {
                Text(name, detail);
            }
            GameObject statBoard = NewUI("StatLeaderboard", page.transform);
            TextMeshProUGUI nextRank = Text("NextRank", page.transform);
            ProfileState profile = Add<ProfileState>(page, p =>
            {
                p.tabs = NewUI("Tabs", page.transform).transform;
                Add<ToggleGroup>(p.tabs.gameObject);
                p.tabTemplate = TabTemplate();
                p.detail = detail;
                // Name, flag and badge are each passed as an array holding a single element.
                p.profileName = new[] { Text("Name", page.transform) };
                p.flag = new[] { Add<RawImage>(NewUI("Flag", page.transform)) };
                p.badge = new[] { Add<RawImage>(NewUI("Badge", page.transform)) };
                // The panel order here matches the order in which the three siblings were created
                // above.
                p.panels = new[] { overview, achievements, leaderboards };
                p.xpBar = Add<Image>(NewUI("XPBar", page.transform));
                p.totalXp = Score(page.transform, "TotalXP");
                p.nextRankXp = Score(page.transform, "NextRankXP");
                p.nextRankDisplay = Add<RankDisplay>(nextRank.gameObject, r => r.label = nextRank);
                Set(p, "_leaderboardPanel", statBoard);
                // The stat board's controller is built here, inside the ProfileState setup, so
                // that it can be stored in the profile's "_leaderboard" field right after.
                UISimpleLeaderboardController stats = Board(statBoard, LeaderboardEntryTemplate());
                // Fixing the mode to Score keeps the board from switching to another data type.
                stats.displayMode = VRacer.Leaderboard.LeaderBoardItemBase.DataType.Score;
                stats.lockDisplayMode = true;
                Set(p, "_leaderboard", stats);
                Set(p, "_leaderboardTitle", Text("Title", statBoard.transform));
            });
            // The next-room button needs the finished ProfileState as its click target, so it is
            // made after Add returns; its GameObject then goes back into "_nextSkinButton".
            Set(profile, "_nextSkinButton", MenuButton(page.transform, "NextRoom", profile, "SelectNext").gameObject);
            // The Mileage button exists only when the target server is not Local. It uses a lambda
            // listener because MenuButton has overloads only for no argument, a bool or an int,
            // and this call passes the string "mileage".
            if (Globals.Settings.target.type != ServerType.Local)
            {
                // online, the node server's stat leaderboard of the mileage the stats show (the other stats' art is not in the commit)
                LabelledButton(overview.transform, "Mileage").onClick.AddListener(() => profile.ShowLeaderboard("mileage"));
            }
            MenuButton(overview.transform, "Clear", profile, "Clear");
            MenuButton(overview.transform, "ClearNoTutorial", profile, "ClearNoTutorial");
            // Back pops the UI state through a UIStateController added to the page; BackButton
            // also gives the label the "options"/"back" key.
            BackButton(page.transform, Add<UIStateController>(page), "PopState");
            CareerDisplay(overview.transform);

            // the achievements not finished yet, with the player's level
            GameObject level = NewUI("Level", achievements.transform);
            // The level display starts hidden.
            level.SetActive(false);
            Add<AchievementLevelDisplay>(level, l =>
            {
                l.level = Text("Title", level.transform);
                l.score = Text("Levels", level.transform);
            });
            GameObject list = NewUI("List", achievements.transform);
            Add<AchievementState>(achievements, a =>
            {
                a.verticalList = list;
                // GetComponent finds the AchievementLevelDisplay only because the Add above has
                // already run on the level object.
                a.level = level.GetComponent<AchievementLevelDisplay>();
                a.container = list.transform;
                a.template = AchievementTemplate();
            });

            // the riders by XP, each with the rank it makes
            UISimpleLeaderboardController xp = Board(leaderboards, LeaderboardEntryTemplate());
            xp.displayMode = VRacer.Leaderboard.LeaderBoardItemBase.DataType.Score;
            xp.lockDisplayMode = true;
            // The XP connector sits on the same object as the XP board it feeds.
            Add<UIXPLeaderBoardConnector>(leaderboards);

        }

        /// <summary>
        /// Adds a leaderboard controller to go and gives it a fresh "Entries" child as container,
        /// so its rows stay apart from other children such as the stat board's Title.
        /// </summary>
        private static UISimpleLeaderboardController Board(GameObject go, UILeaderboardItem template)
        {
            return Add<UISimpleLeaderboardController>(go, b =>
            {
                b.container = NewUI("Entries", go.transform).transform;
                b.template = template;
            });
        }

        /// <summary>The career's cup, stars and helmets (blank placeholders), bright once won.</summary>
        private static void CareerDisplay(Transform parent)
        {
            foreach (VRacer.DataModel.CareerGraph career in Globals.CareerList)
            {
                // A cup is created only for careers whose cupPrefab is null, so any existing
                // prefab is kept.
                if (career.cupPrefab == null)
                {
                    career.cupPrefab = EngineHost.Asset(() => New("Cup")).transform;
                }
            }
            GameObject go = NewUI("Career", parent);
            Transform helmets = New("Helmets", go.transform).transform;
            for (int i = 0; i < 3; i++)
            {
                // This produces Helmet1 to Helmet3, since the index is shifted by one for the
                // names.
                Add<MeshRenderer>(New("Helmet" + (i + 1), helmets));
            }
            GameObject stars = New("Stars", go.transform);
            Add<ProfileCareerDisplay>(go, c =>
            {
                // Index 0 is read, so CareerList must hold at least one career; the display tracks
                // only the first.
                c.careerId = Globals.CareerList[0].uid;
                // The hologram and depth-only materials are two separate instances of the same
                // unlit color shader.
                c.hologram = new Material(Shader.Find("Unlit/Color"));
                c.depthOnly = new Material(Shader.Find("Unlit/Color"));
                c.cupHolder = New("Cup", go.transform).transform;
                // The star is built as its own asset and given to the ArrayDuplicator as the item
                // it copies.
                c.starRoot = Add<ArrayDuplicator>(stars, a => a.item = EngineHost.Asset(() => Add<MeshRenderer>(New("Star")).gameObject).transform);
                c.helmetRoot = helmets;
                c.title = Text("Title", go.transform);
                c.badge = Add<RawImage>(NewUI("Badge", go.transform));
            });
        }

        /// <summary>
        /// The save points' list (a prefab the save point manager opens): a toggle a save point, the
        /// load button once one is chosen, and cancel.
        /// </summary>
        private static SavePointList SavePointListTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("SavePoints", null);
                // A sorting order of 5 draws this canvas above canvases with a lower order.
                Add<Canvas>(go).sortingOrder = 5;
                Add<GraphicRaycaster>(go);
                Text("Title", go.transform, "Restore a save point?");
                GameObject list = NewUI("List", go.transform);
                Add<ToggleGroup>(list);
                // The row template is a separate asset with no parent; the list clones it into
                // "List" via "_listContainer".
                DirectorReplayItem item = EngineHost.Asset(() =>
                {
                    GameObject i = NewUI("SavePoint", null);
                    Add<DirectorReplayItem>(i, r =>
                    {
                        Set(r, "_label", Text("Label", i.transform));
                        Set(r, "toggle", Add<Toggle>(i));
                        Set(r, "deleteButton", NewUI("Delete", i.transform));
                    });
                    return i;
                }).GetComponent<DirectorReplayItem>();
                SavePointList savePoints = Add<SavePointList>(go, s =>
                {
                    Set(s, "_template", item);
                    Set(s, "_listContainer", list.transform);
                });
                // The load button targets savePoints, so it can only be made after the
                // SavePointList is added; its GameObject is then stored in "_loadButton".
                Set(savePoints, "_loadButton", MenuButton(go.transform, "Load", savePoints, "Load").gameObject);
                MenuButton(go.transform, "Cancel", savePoints, "Cancel");
                return go;
            }).GetComponent<SavePointList>();
        }

        /// <summary>The achievements of the build settings, one asset a kind (Settings/Achievements/KIND).</summary>
        private static AchievementList Achievements()
        {
            const string folder = "Settings/Achievements/";
            AchievementList list = Load<AchievementList>("Settings/Achievements");
            // Whatever list the loaded asset held is replaced by these eight kinds, in this order.
            list.list = new List<AchievementBase>
            {
                Load<CreditsAchievement>(folder + "Credits"),
                Load<HitsAchievement>(folder + "Hits"),
                Load<LiveryAchievement>(folder + "Livery"),
                Load<MedalAchievement>(folder + "Medal"),
                Load<MilesAchievement>(folder + "Miles"),
                Load<PerfectLapAchievement>(folder + "PerfectLap"),
                Load<PhotoAchievement>(folder + "Photo"),
                Load<WeeklyAchievement>(folder + "Weekly")
            };
            return list;
        }
    }
}
