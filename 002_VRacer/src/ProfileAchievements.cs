/*
 * Keeps per-profile counters as plain serializable integers. The two-argument constructor adds two
 * sets field by field. LogStats sends each positive counter to analytics. Display builds one of
 * three localized text pages, mixing this object's counters with race counts from the global
 * profile's stats and the mileage shown for that profile.
 */
using System;
using UnityEngine;

/// <summary>
/// Accumulated on profile.
/// </summary>
[Serializable]
public class ProfileAchievements
{
    public int missiles;
    public int mines;
    public int kills;
    public int hits;
    public int photosShared;
    public int perfectLaps;
    public int mileage;
    public int timeInRace;
    public int timeInLivery;

    public ProfileAchievements() { }

    /// <summary>
    /// Sums are taken field by field in the default unchecked context, so an int overflow wraps.
    /// </summary>
    public ProfileAchievements(ProfileAchievements a, ProfileAchievements b)
    {
        missiles = a.missiles + b.missiles;
        mines = a.mines + b.mines;
        kills = a.kills + b.kills;
        hits = a.hits + b.hits;
        photosShared = a.photosShared + b.photosShared;
        perfectLaps = a.perfectLaps + b.perfectLaps;
        mileage = a.mileage + b.mileage;
        timeInRace = a.timeInRace + b.timeInRace;
        timeInLivery = a.timeInLivery + b.timeInLivery;
    }

    public void LogStats()
    {
        LogIfValue("missiles", missiles);
        LogIfValue("mines", mines);
        LogIfValue("kills", kills);
        LogIfValue("hits", hits);
        LogIfValue("photosShared", photosShared);
        LogIfValue("perfectLaps", perfectLaps);
        LogIfValue("mileage", mileage);
        LogIfValue("timeInRace", timeInRace);
        LogIfValue("timeInLivery", timeInLivery);
    }

    void LogIfValue(string type, int count)
    {
        // Counts of zero or below are not sent.
        if (count > 0)
        {
            AnalyticsManager.Instance.LogRaceStat(type, count);
        }
    }

    public string Display(int index)
    {
        // With engine -1 and every other criterion left open, the filter accepts every entry
        // except quick-race FreeForAll. The default engine of 0 would have limited it to engine 0.
        RaceEntryFilter f = new RaceEntryFilter();
        f.engine = -1;

        var raceCount = Globals.Profile.Stats.RaceCount(f);
        var raceWon = Globals.Profile.Stats.RaceWon(f);

        var convertDistance = JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard.Value;
        // Mileage comes from Globals.Profile.AchievementsToDisplay, not from this instance. It is
        // divided by 1000 in integer math, so 2999 becomes 2 before ConvertSpeed and rounding.
        var mileage = Mathf.RoundToInt(JMonoSingleton<LocalSettingsManager>.Instance.Settings.ConvertSpeed(Globals.Profile.AchievementsToDisplay.mileage / 1000));
        // timeInRace and timeInLivery are read as seconds.
        var ts = new TimeSpan(0, 0, timeInRace);
        var ts2 = new TimeSpan(0, 0, timeInLivery);

        // Index 0 gives the racing summary and 1 the combat counters. Any other index gives livery
        // time and shared photos. "#,0" groups thousands.
        switch (index)
        {
            case 0:
                return $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.racecount")}: {raceCount:#,0}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.racewon")}: {raceWon:#,0}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.timeinrace")}: {ts.ToString("hh\\:mm\\:ss")}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.mileage")}: {mileage:#,0} {(convertDistance ? "miles" : "km")}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.perfectlaps")}: {perfectLaps:#,0}";
            case 1:
                return $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.kills")}: {kills:#,0}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.hits")}: {hits:#,0}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.missiles")}: {missiles:#,0}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.mines")}: {mines:#,0}";
            default:
                return $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.timeinlivery")}: {ts2.ToString("hh\\:mm\\:ss")}\n" +
                       $"{JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("stats.photosshared")}: {photosShared:#,0}";
        }
    }
}
