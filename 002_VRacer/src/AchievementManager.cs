/*
 * Tracks the player's achievements and store for the loaded profile and derives progress summaries
 * from them. Nothing is populated until GameManager raises its profile-ready event. That handler
 * binds clones of the configured achievement list and store to the profile's stats, and the other
 * methods read that shared list. GetIncentive keeps a rotating index across calls and
 * GetJustCompleted rewinds it, so each completion check starts a fresh round of suggestions. In
 * arcade mode the unfinished and just-completed queries return empty lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

public class AchievementManager : JMonoSingleton<AchievementManager>
{
    /// <summary>
    /// Stays null until OnProfileReady runs; GetIncentive checks for that, the other methods do
    /// not.
    /// </summary>
    public AchievementList all;
    ProfileStats _stats;
    StoreList _store;
    public StoreList Store => _store;
    private void Start()
    {
        GameManager.Instance.OnProfileReady += OnProfileReady;
    }
    private void OnProfileReady(UserProfile profile)
    {
        _stats = profile.Stats;
        // Achievements are bound to the profile's stats here; the store is taken from the settings
        // the same way, without stats.
        all = Globals.Settings.AchievementsToUse.Clone(_stats);
        _store = Globals.Settings.StoreToUse.Clone();

        LocalSettingsManager.Instance.Settings.CheckThatSelectionHasBeenPurchased();
    }

    [ContextMenu("DebugAchievements")]
    public void DebugAllAchievements()
    {
        foreach (AchievementBase a in all.list)
        {
            Debug.Log($"{a.Title}, {a.Desc} --> {a.Progress}");
        }       

        int totalCredits = 0;
        foreach (AchievementBase a in all.list)
        {
            foreach(int credit in a.credits)
                totalCredits += credit;
        }
        Debug.Log($"Total credits={totalCredits}");
    }

    [ContextMenu("DebugAchievements")]
    public void DebugAchievementCompleted()
    {
        foreach (AchievementBase a in GetJustCompleted())
        {
            Debug.Log(a.name);
        }
    }

    /// <summary>
    /// Returns completed levels over available levels, summed across all achievements. For example,
    /// two achievements with 3 needed values each and 4 levels done give "4/6".
    /// </summary>
    public string GetLevel()
    {
        int level = 0;
        int max = 0;

        foreach (AchievementBase a in all.list)
        {
            max += a.neededValue.Length;
            level += a.CompletedLevels;
        }

        return level + "/" + max;
    }

    /// <summary>
    /// Each level costs one star more than the last, starting at 3. For example, 10 stars pay 3 and
    /// then 4, leaving 3, which is short of 5, so the index is 2. Reaching the cap of 5 takes
    /// 3+4+5+6+7 = 25 stars.
    /// </summary>
    public int GetPlayerLevelIndex()
    {
        int stars = 0;
        foreach (AchievementBase a in all.list)
        {
            stars += a.CompletedLevels;
        }

        int level = 0;
        int starsForLevelUp = 3;
        while (stars >= starsForLevelUp)
        {
            stars -= starsForLevelUp;
            starsForLevelUp++;
            level++;
        }

        return Mathf.Min(level, 5);

    }

    /// <summary>
    /// Persists between calls so each GetIncentive call advances to the next candidate; -1 makes
    /// the first step land on 0.
    /// </summary>
    int _incentiveIndex = -1;
    public AchievementBase GetIncentive()
    {
        if (all == null || JMonoSingleton<ArcadeManager>.Instance.IsArcade)
            return null;

        // Sorting first makes the rotating index walk the list in progress order.
        all.SortByProgress();

        int size = Unfinished.Count;
        if (size == 0)
            return null;

        // Bounded to 100 steps so the loop ends even if every inspected entry is completed.
        int tryNum = 100;
        while(tryNum > 0)
        {
            tryNum--;
            _incentiveIndex = (_incentiveIndex + 1) % size;
            // Reaching an entry with no progress wraps the rotation back to the start.
            if (all.list[_incentiveIndex].Progress == 0)
                _incentiveIndex = 0;
            if (!all.list[_incentiveIndex].Completed)
                break;
        }

        // An achievement with no progress is never offered as an incentive.
        if (all.list[_incentiveIndex].Progress <= 0)
            return null;

        return all.list[_incentiveIndex];
    }

    public List<AchievementBase> Unfinished => JMonoSingleton<ArcadeManager>.Instance.IsArcade ? new List<AchievementBase>() : all.list.FindAll(x => !x.Completed);

    public List<AchievementBase> GetJustCompleted()
    {
        if (JMonoSingleton<ArcadeManager>.Instance.IsArcade)
            return new List<AchievementBase>();

        // Rewinds the incentive rotation so the next GetIncentive call starts from the first
        // entry.
        _incentiveIndex = -1;
        // JustCompleted returns -1 when the achievement was not newly completed against these
        // stats.
        return all.list.FindAll(x => x.JustCompleted(_stats) != -1);
    }

    [ContextMenu("ForceCompletedForDebug")]
    public void ForceCompletedForDebug()
    {
        // Assumes the list holds at least three achievements.
        for (int i = 0; i < 3; i++)
        {
            all.list[i].ForceCompletedForDebug();
        }
    }
}
