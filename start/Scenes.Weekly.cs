using Meltetor.StateMachines;
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;
using VRacer.GameLogic;
using VRacer.UI.View;

namespace VRacerStart
{
    /// <summary>
    /// The weekly challenge (ui state weekly, a time race on the week's track against the ghosts
    /// of its leaderboard): its page with this week's and last week's summaries (track, laps,
    /// league and leaderboard), the leagues to pick (250, 450 and 600cc) and the play button; and
    /// this week's summary on the main menu.
    /// </summary>
    public static partial class Scenes
    {
        private static void BuildWeekly(Transform states, UICoreController core)
        {
            // the tracks' thumbnails are art: blank ones, which the summaries size themselves by
            foreach (TrackDesc track in Globals.TrackDescData.tracks)
            {
                Set(track, "_thumbnail", new Texture2D(16, 9));
            }

            GameObject page = Page("Weekly", states, "weekly", StateSearchPattern.OnlyThisState);
            Add<GameTypeState>(page, s => s.mapping = new[] { new GameTypeState.StateToGameType { state = "weekly", type = GameType.WeeklyChallenge } });
            Add<GameModeState>(page, s => s.mapping = new[] { new GameModeState.StateToGameMode { state = "weekly", mode = GameMode.TimeTrial } });
            BackButton(page.transform, core, "BackButton");
            MenuButton(page.transform, "Play", core, "TryPlay");
            Add<UIWeeklyChallengeController>(page, w =>
            {
                w.summary = new[] { WeeklySummary("ThisWeek", page.transform), WeeklySummary("LastWeek", page.transform) };
                w.template = EngineHost.Asset(() =>
                {
                    GameObject go = NewUI("League", null);
                    Add<Image>(go);
                    Add<Toggle>(go);
                    return Add<UIWeeklyLeagueToggle>(go, l => l.label = Add<TextMeshProUGUI>(NewUI("Label", go.transform))).gameObject;
                }).GetComponent<UIWeeklyLeagueToggle>();
            });

            GameObject main = NewUI("WeeklyOnMainScreen", states);
            // shown once the menu is reached, not as the states are passed on the way to another page
            Add<StateActivated>(main, s =>
            {
                s.statePattern = new ListeningToStates { states = "selectmode", searchPattern = StateSearchPattern.OnlyThisState };
                s.activateOnLateUpdate = true;
            });
            Add<Canvas>(main);
            WeeklySummary("ThisWeek", main.transform);
            Add<UIWeeklyOnMainScreenController>(main.transform.GetChild(0).gameObject);
        }

        /// <summary>A week's summary: its title, track (name and thumbnail), laps, league and leaderboard.</summary>
        private static WeeklyChallengeSummaryController WeeklySummary(string name, Transform parent)
        {
            GameObject go = NewUI(name, parent);
            GameObject board = NewUI("Leaderboard", go.transform);
            return Add<WeeklyChallengeSummaryController>(go, s =>
            {
                s.title = Add<TextMeshProUGUI>(NewUI("Title", go.transform));
                Add<LocalizedText>(s.title.gameObject, t => t.key = "this week");
                s.trackName = Add<TextMeshProUGUI>(NewUI("Track", go.transform));
                s.lapCount = Add<TextMeshProUGUI>(NewUI("Laps", go.transform));
                s.league = Add<TextMeshProUGUI>(NewUI("League", go.transform));
                s.trackImg = Add<RawImage>(NewUI("Thumbnail", go.transform));
                Add<AspectRatioFitter>(s.trackImg.gameObject);
                s.listController = Add<UISimpleLeaderboardController>(board, b =>
                {
                    b.container = NewUI("Entries", board.transform).transform;
                    b.template = LeaderboardEntryTemplate();
                });
            });
        }
    }
}
