/*
 * Tests the achievement levels, the player's level built from their stars, and how save points are
 * written and pruned. Achievements use a test subclass whose Compute returns a field, so each test
 * controls progress directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meltetor;
using UnityEngine;
using Xunit;

/// <summary>The achievements' levels, the player's level and the save points kept.</summary>
public class ProfileRulesTests : GameTest
{
    /// <summary>An achievement counting a value the test sets.</summary>
    class Counted : AchievementBase
    {
        public int value;
        public override int Compute(ProfileStats stats) => value;
    }

    static Counted Achievement(int value)
    {
        Counted a = ScriptableObject.CreateInstance<Counted>();
        // Three levels with thresholds 10, 100 and 1000 and rewards 5, 20 and 100.
        a.neededValue = new[] { 10, 100, 1000 };
        a.credits = new[] { 5, 20, 100 };
        a.value = value;
        a.Init(null);
        return a;
    }

    [Fact]
    public void AnAchievementReachesOneLevelACheckAndTheLastCompletesIt()
    {
        Counted a = Achievement(7);
        // A value of 7 has no level yet, progress is 7/10 = 0.7, and the reward shown is the next
        // level's 5.
        Assert.Equal((0, 0.7f, 5), (a.CompletedLevels, a.Progress, a.Reward));
        Assert.Equal(-1, a.JustCompleted(null));
        a.value = 5000;
        // Even when the value passes every threshold, each call completes only one level: 0, 1, 2,
        // then -1.
        Assert.Equal(new[] { 0, 1, 2, -1 }, Enumerable.Range(0, 4).Select(_ => a.JustCompleted(null)));
        Assert.True(a.Completed);
        // Once complete, the reward is 0 and the progress is -1.
        Assert.Equal((3, 0, -1f), (a.CompletedLevels, a.Reward, a.Progress));
        a.RollBack(); // the results' card shows the level just reached
        Assert.Equal(100, a.Reward);
        a.RollForward();
        Assert.True(a.Completed);
        // A value already at the last threshold is complete straight after Init.
        Assert.True(Achievement(1000).Completed);

        AchievementList list = ScriptableObject.CreateInstance<AchievementList>();
        list.list = new List<AchievementBase> { Achievement(1000), Achievement(20), Achievement(5) };
        // Progress is 5/10 = 0.5, 20/100 = 0.2, and -1 for the completed one, and Clone orders
        // them in that sequence.
        Assert.Equal(new[] { 0.5f, 0.2f, -1f }, list.Clone(null).list.Select(x => x.Progress)); // the closest first, the finished last
    }

    [Fact]
    public void ThePlayersLevelTakesOneStarMoreAtEachLevelUpToTheFifth()
    {
        AchievementManager manager = Make<AchievementManager>("achievements");
        manager.all = ScriptableObject.CreateInstance<AchievementList>();
        manager.all.list = new List<AchievementBase> { Achievement(1000), Achievement(1000), Achievement(150) };
        // One star per completed level: 3 + 3 + 2 = 8 of 9.
        Assert.Equal("8/9", manager.GetLevel());
        Assert.Equal(2, manager.GetPlayerLevelIndex()); // 3 stars, then 4 more
        manager.all.list = Enumerable.Range(0, 11).Select(_ => (AchievementBase)Achievement(1000)).ToList();
        // Each level needs one more star than the last: 3, 7, 12, 18, 25, 33. Eleven completed
        // achievements give 33 stars, but the index stays at 5.
        Assert.Equal(5, manager.GetPlayerLevelIndex()); // 33 stars would make the sixth
    }

    [Fact]
    public void ADaysSavePointIsWrittenOverAndOnlyTheNewestAreKept()
    {
        SavePointManager manager = Make<SavePointManager>("savepoints", m => m.maxSavePoints = 2);
        string folder = Path.Combine(DataPath, "SavePoints");
        Directory.CreateDirectory(folder);
        foreach (string day in new[] { "2024-01-01", "2024-06-01", "2025-01-01" })
        {
            File.WriteAllText(Path.Combine(folder, day + ".sav"), day);
        }
        // Both saves go to today's file, so the second overwrites the first. With a maximum of 2,
        // only today's file and the newest older file remain, listed newest first.
        manager.Save("first");
        manager.Save("second");
        string today = DateTime.Now.ToString("yyyy-MM-dd") + ".sav";
        Assert.Equal(new[] { today, "2025-01-01.sav" }, manager.List.Select(f => f.Name));
        Assert.Equal("second", File.ReadAllText(Path.Combine(folder, today)));
    }
}
