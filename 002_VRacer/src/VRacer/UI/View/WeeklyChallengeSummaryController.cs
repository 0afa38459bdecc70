/*
 * Shows one week's challenge summary: the track thumbnail, name, lap count and a league's
 * leaderboard. Setup(week) must come before ReadEntries, which uses the stored week. Scores arrive
 * asynchronously through OnReceived.
 */
using Meltetor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace VRacer.UI.View
{
    public class WeeklyChallengeSummaryController : JMonoBehaviour
    {
        public TextMeshProUGUI          title;
        public TextMeshProUGUI          trackName;
        public TextMeshProUGUI          lapCount;
        public TextMeshProUGUI          league;
        public RawImage                 trackImg;
        public UISimpleLeaderboardController    listController;

        TrackDesc _desc;
        int _week;

        [ContextMenu( "Test" )]
        public void     UnitTest()
        {
            // Context-menu check: shows week 80 and league 0.
            Setup( 80 );
            ReadEntries( 0 );
        }

        public void     Setup(int week)
        {
            // Stored before the track lookup, so a failed lookup still leaves ReadEntries with the
            // week.
            _week = week;
            var ctx = JMonoSingleton<WeeklyChallengeManager>.Instance.GetChallengeContext( week );
            _desc = JMonoSingleton<TrackManager>.Instance.GetTrackById(ctx.trackId);
            if( _desc == null)
            {
                Debug.LogError("Desc not found for context.trackId=" + ctx.trackId);
                return;
            }

            trackImg.texture    = _desc.LoadThumbnail( false );
            // Width over height, e.g. 512×256 gives 2.
            trackImg.GetComponent<AspectRatioFitter>().aspectRatio = trackImg.texture.width * 1f / trackImg.texture.height;
            // Only past or other weeks get a "WEEK n" title. The current week keeps the title it
            // already has.
            if (week != JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index )
                title.text = JMonoSingleton<LocalizationManager>.Instance.Get( "WEEK" ) + " " + week.ToString();
            trackName.text  = _desc.name;
            lapCount.text   = ctx.lapCount.ToString() + " " + JMonoSingleton<LocalizationManager>.Instance.Get("LAPS");
        }

        public void     ReadEntries(int cc)
        {
            // Cleared first so rows from the previous league don't remain while the new request is
            // pending.
            listController.Clear();
            league.text     = JMonoSingleton<WeeklyChallengeManager>.Instance.leagueName[cc];
            JMonoSingleton<WeeklyChallengeManager>.Instance.RequestChallengeScores( _week, cc, OnReceived );

            // For the current week a top-10 time leaderboard read of the weekly board is also
            // requested, only while visible, and its result is dropped.
            if (gameObject.activeInHierarchy && _week == JMonoSingleton<WeeklyChallengeManager>.Instance.Challenge.Index )
                JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.WeeklyChallenge).ReadLeaderboard(JMonoSingleton<LeaderBoardService>.Instance.WeeklyChallengeLeaderBoardId(_week, cc), false, LeaderboardMode.Time, 10, x => { }, true);
        }

        void    OnReceived( System.Collections.Generic.List<Leaderboard.LeaderBoardItem> list )
        {
            // Receives the list requested in ReadEntries and displays it together with the
            // manager's weekly board.
            listController.Display( list, JMonoSingleton<WeeklyChallengeManager>.Instance.WeeklyLeaderBoard, false );
        }
    }
}
