/*
 * Drives the career from the main menu to the championship's map of events, races its events with
 * the RaceTests helpers, and checks medals, unlocks, the lock on a paid track, and that the
 * profile's career history survives a restart. The second test calls the CareerGraph directly:
 * RefreshStatus first, then UpdateChallengeAfterRace with hand-built history entries, to check
 * unlocking, keeping of the best medal, credit differences and the score.
 */
using System.Linq;
using Meltetor.StateMachines;
using UnityEngine;
using VRacer.DataModel;
using VRacer.UI.View;
using VRacerStart;
using Xunit;

/// <summary>
/// The career from the main menu: its championship's map of events, raced and recorded in the
/// profile.
/// </summary>
public class CareerTests : GameTest
{
    /// <summary>
    /// Clicks the first nav button and then the championship, waiting a second after each so the
    /// menu transitions finish.
    /// </summary>
    void BootToEvents()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        Program.Run("click NavButton(Clone)#1");
        Program.Run("seconds 1");
        Program.Run("click Championship(Clone)");
        Program.Run("seconds 1");
    }

    /// <summary>
    /// The career the UI currently shows, read through the UI controller singleton.
    /// </summary>
    static CareerGraph Career => JMonoSingleton<UICoreController>.Instance.CurrentCareer;

    /// <summary>Races the selected event from its map, through the podium; gives the place.</summary>
    static int RaceTheEvent()
    {
        Program.Run("click Play");
        Program.Run("seconds 8");
        Program.Run("click Start");
        // Rides until the ui state reaches the podium results, then reads the rank before the
        // podium screens are passed.
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.results");
        int place = Globals.RaceResults.rank;
        RaceTests.ThroughThePodium();
        Program.Run("click Next event");
        Program.Run("seconds 2");
        return place;
    }

    [Fact]
    public void EachEventsMedalOpensTheNextOneUpToTheEventOnAPaidTrackAndTheyStayAfterARestart()
    {
        BootToEvents();
        Assert.Contains("CareerEvent_1 [Toggle] off (disabled)", EngineHost.Screen());
        Program.Run("click CareerEvent_1"); // locked: it stays unselected
        // The selected challenge stays 0, the first event, after the click on the locked one.
        Assert.Equal(0, JMonoSingleton<UICoreController>.Instance.challengeId.Value);
        int place = RaceTheEvent();
        // The medal is 3 minus the place, so first place gives 2 (gold) and third gives 0
        // (bronze).
        Assert.Equal(3 - place, Career.nodes[0].AchievedMedal(Career));
        Assert.Equal("main.selectmode.career.selectevent", RaceTests.UiState);
        Assert.Contains("CareerEvent_1 [Toggle] on", EngineHost.Screen());
        Assert.False(GameObject.Find("CareerEvent_1").transform.Find("NotBought").gameObject.activeSelf); // a track that needs no purchase

        int second = RaceTheEvent();
        Assert.Equal(3 - second, Career.nodes[1].AchievedMedal(Career));
        Assert.Contains("CareerEvent_2 [Toggle] on", EngineHost.Screen());
        Assert.True(GameObject.Find("CareerEvent_2").transform.Find("NotBought").gameObject.activeSelf); // Red Canyon: the pass's lock and warning, no Play
        Assert.Contains("CareerEvents/Desc [Text] \"Part of Star League\"", EngineHost.Screen());
        Assert.DoesNotContain("CareerEvents/Play", EngineHost.Screen());

        EngineHost.Reset();
        BootToEvents();
        // After the reboot, the ranks of both races are in the history in the order they were
        // raced.
        Assert.Equal(new[] { place, second }, Globals.Profile.careerHistory.Select(h => h.rank));
        Assert.Contains("CareerEvent_2 [Toggle] on", EngineHost.Screen());
        Program.Run("click CareerEvents/Back");
        Program.Run("click Career/Back");
        Program.Run("seconds 1");
        Program.Run("click NavButton(Clone)#6");
        Assert.Contains("ProfileCareer/Title [Text] \"Star League\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AnEventOpensOnlyAfterAMedalOnTheOneBeforeAndABetterMedalPaysTheDifference()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        CareerGraph career = Globals.CareerList[0];
        CareerNode first = career.nodes[0];
        // Builds a history entry for the first node of this career that carries only the given
        // rank.
        CareerHistoryEntry Race(int rank)
        {
            CareerHistoryEntry entry = new CareerHistoryEntry { rank = rank };
            entry.SetId(career.uid, first.uid);
            return entry;
        }

        // Status is computed before the first check, so the second node starts out locked.
        career.RefreshStatus();
        Assert.False(career.nodes[1].Unlocked);
        career.UpdateChallengeAfterRace(Race(4)); // fourth: no medal
        Assert.False(career.nodes[1].Unlocked);
        career.UpdateChallengeAfterRace(Race(3)); // bronze
        Assert.True(career.nodes[1].Unlocked);
        // With a bronze already held, the gold pays only the difference between the two race
        // rewards, not the full gold reward.
        Assert.Equal(first.GetCreditsForRace(1) - first.GetCreditsForRace(3), first.GetCredits(career, Race(3), Race(1)));
        career.UpdateChallengeAfterRace(Race(1)); // gold
        career.UpdateChallengeAfterRace(Race(2)); // a worse race keeps the gold
        Assert.Equal(2, first.AchievedMedal(career));
        Assert.Equal(3, career.CurrentScore);
        Assert.Equal(0, career.AchievedTrophy); // bronze: 3 points, the silver trophy needs 4
    }
}
