/*
 * Two tests that drive the booted game through text commands and read its screen dump. The first
 * takes this week's challenge track from the menus through a timed race, then checks four things:
 * the leaderboard row, a leaderboard file on disk, the weekly race count and that the engine
 * logged no errors. The second checks the weekly timer's index arithmetic and the track and turbo
 * rotation directly on the manager.
 */
using System;
using System.IO;
using System.Linq;
using Meltetor;
using UnityEngine;
using VRacer.DataModel;
using VRacerStart;
using Xunit;

/// <summary>
/// The weekly challenge from the quick race page: this week's track in the player's league,
/// raced against the clock and posted to that week's leaderboard.
/// </summary>
public class WeeklyTests : GameTest
{
    [Fact]
    public void AWeeklyRaceInThe250ccLeagueIsPostedToThatWeeksLeaderboardWithItsTime()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        Globals.Profile.raceHistory.xp = 100; // the online modes show once the player has raced
        WeeklyChallengeManager weekly = JMonoSingleton<WeeklyChallengeManager>.Instance;
        // The track comes from the context of the current challenge index, so the name expected on
        // screen follows whatever week the clock falls in.
        TrackDesc track = Globals.TrackDescData.GetTrackById(weekly.GetChallengeContext(weekly.Challenge.Index).trackId);
        if (track.iap != IAPId.NONE) // a week on a track of a pack: the player owns it, as a test may say
        {
            UnpaidStore store = new UnpaidStore();
            store.Owned.Add(track.iap);
            JServices.Get<IIAPChecker>().RegisterStore(store);
        }
        Program.Run("click NavButton(Clone)#6");
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
        Program.Run("click NavButton(Clone)#2");
        Program.Run("seconds 1");
        Program.Run("click NavButton(Clone)#5");
        Program.Run("seconds 2");
        Assert.Contains("Weekly/ThisWeek/Track [Text] \"" + track.name + "\"", EngineHost.Screen());
        Program.Run("click League(Clone)#2");
        Program.Run("click League(Clone)#1"); // 250cc
        Program.Run("click Play");
        Program.Run("seconds 8");
        Program.Run("click Start");
        RaceTests.Ride(() => RaceTests.UiState.StartsWith("main.podium"));
        // The final time is captured before leaving the podium and formatted with the same display
        // helper, so it can be matched as exact text in the leaderboard row.
        string time = Timer.Display(JMonoSingleton<TimeManager>.Instance.FinalTime);
        RaceTests.ThroughThePodium();
        Program.Run("click ReplayStep/Menu");
        Program.Run("seconds 3");

        Assert.Equal("main.selectmode.quickrace.weekly", RaceTests.UiState);
        // The pattern accepts any entry number, but it requires the Rider text "Player" to be
        // followed on the very next line by a Time text holding the captured time.
        Assert.Matches("Weekly/ThisWeek/Leaderboard/Entries/Entry\\(Clone\\)#\\d+/Rider \\[Text\\] \"Player\"\\n[^\\n]*/Time \\[Text\\] \"" + time + "\"", EngineHost.Screen());
        // The file name is built from this week's challenge index, so a run in another week looks
        // for another file.
        Assert.True(File.Exists(Path.Combine(DataPath, "gamedata", "leaderboard_weekly_" + weekly.Challenge.Index + "_0.json")));
        Assert.Equal(1, Globals.Profile.raceHistory.WeeklyCount);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void EachWeekRacesTheNextTrackOfTheRotationWithTurboEveryThirdWeek()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 1");
        WeeklyChallengeManager weekly = JMonoSingleton<WeeklyChallengeManager>.Instance;
        // A timer built with offset -1 stands for the previous week, which must be one index lower
        // and already over.
        WeeklyChallengeManager.WeeklyChallengeTimer lastWeek = new WeeklyChallengeManager.WeeklyChallengeTimer(weekly.startDate, weekly.startMonth, -1);
        Assert.Equal(weekly.Challenge.Index - 1, lastWeek.Index);
        Assert.True(lastWeek.ChallengeOver);
        Assert.False(weekly.Challenge.ChallengeOver);
        Assert.InRange(weekly.Challenge.TimeLeft, TimeSpan.Zero, TimeSpan.FromDays(7));

        // The rotation repeats every 24 weeks: week 0 races track "2", week 23 races track "3",
        // and week 5 matches week 29.
        Assert.Equal("2", weekly.GetChallengeContext(0).trackId);
        Assert.Equal("3", weekly.GetChallengeContext(23).trackId);
        Assert.Equal(weekly.GetChallengeContext(5).trackId, weekly.GetChallengeContext(5 + 24).trackId);
        // Over weeks 0 to 4 only weeks 1 and 4 have turbo on, three weeks apart.
        Assert.Equal(new[] { false, true, false, false, true }, Enumerable.Range(0, 5).Select(w => weekly.GetChallengeContext(w).turbo));
        // every track of the rotation is in the game's data, forward or reverse
        Assert.All(Enumerable.Range(0, 24), w => Assert.NotNull(Globals.TrackDescData.GetTrackById(weekly.GetChallengeContext(w).trackId)));
    }
}
