/*
 * Serializable profile history holding credits, xp, multipliers, a comma-separated list of weekly
 * keys and the race entries. The entries are left out of JSON. Encrypt packs them into the save
 * array of compact RaceEntrySave structs before saving. Decrypt unpacks save back into entries and
 * then empties it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

[Serializable]
public class ProfileHistory
{
    [JsonIgnore] public List<RaceEntry> entries = new List<RaceEntry>();

    public RaceEntrySave[] save = new RaceEntrySave[0];

    public int credits;
    public int allTimeCredits;
    public int xp;
    public int careerBadge = -1;
    public int unlockedDecals = 4;

    public int xpMultiplier = 1;
    public int creditMultiplier = 1;
    public int multiplierRemaining = 0;
    public string weekly = "";

    public void AddWeekly(int week, int cc)
    {
        // Keys look like "12_3" (week_cc). A key already in the list is not added again. A comma
        // separates keys only after the first.
        var text = week + "_" + cc;
        var split = weekly.Split(',');
        foreach(var str in split)
        {
            if (str == text)
                return;
        }

        if (!string.IsNullOrEmpty(weekly))
            weekly += ",";
        weekly += text;
    }
    
    [JsonIgnore]
    public int WeeklyCount
    { 
      get
      {
        // An empty string means zero entries. Otherwise each comma-separated key counts once.
        if (string.IsNullOrEmpty(weekly))
            return 0;
        return weekly.Split(',').Length;
      }
    }

    public void Encrypt()
    {
        if (entries.Count == 0)
        {
            save = new RaceEntrySave[0];
            return;
        }

        save = new RaceEntrySave[entries.Count];
        for(int i = 0; i < entries.Count; ++i)
        {
            save[i] = new RaceEntrySave(entries[i]);
        }
    }

    public void Decrypt()
    {
        entries.Clear();
        foreach(var v in save)
        {
            entries.Add(v.ToRaceEntry());
        }
        // save is emptied after unpacking, so Encrypt has to run again before the next save.
        save = new RaceEntrySave[0];
    }
}
