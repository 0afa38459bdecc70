/*
 * Answers queries over a ProfileHistory's race entries. Most queries first narrow the entries
 * through RaceEntryFilter.Match. They then count wins, take the best time, score or rank, count
 * best ranks per track, or total time. BestRankQuickRace instead scans every entry for quick races
 * on one track.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VRacer.DataModel;
using System;

/// <summary>
/// Helper class to compute stats based on data in history
/// </summary>
public class ProfileStats 
{
    public ProfileHistory _history;

    public ProfileStats(ProfileHistory h)
    {
        _history = h;
    }

    public int RaceCount(RaceEntryFilter filter)
    {
        var filtered = Filtered(filter);
        return filtered.Count;
    }
    
    public int RaceWon(RaceEntryFilter filter)
    {
        int count = 0;

        var filtered = Filtered(filter);
        foreach (var v in filtered)
            if (v.rank == 1) count++;
        return count;
    }

    /// <summary>
    /// Note that this is different than race won, as race won would count all gold medals in different difficulty.
    /// Like winning a perfect race would mean 8 meda/race win.
    /// </summary>
    public int GoldMedalWon(RaceEntryFilter filter)
    {
        var filtered = Filtered(filter);
        int count = 0;
        // Key leaves out the date, so repeated wins with the same mode, type, difficulty, engine,
        // lap count and track count once.
        HashSet<int> set = new HashSet<int>();
        foreach (var v in filtered)
        {
            if (v.rank == 1)
            {
                var key = v.Key;
                if (!set.Contains(key))
                {
                    set.Add(key);
                    ++count;
                }


            }
        }
        return count;
    }

    Dictionary<int, int> _bestRankQuickRace;
    public int BestRankQuickRace(int trackId)
    {
        // 10 is returned when no quick race exists on the track.
        int rank = 10; //more than level 8 (both add on?)
        foreach (var v in _history.entries)
        {
            if (v.type == GameType.Quick && v.track == trackId)
            {
                rank = Mathf.Min(rank, v.rank);

                // Rank 1 cannot be improved, so the scan stops early.
                if (rank == 1)
                    break;
            }
        }
        return rank;
    }

    public int GetHighScore(RaceEntryFilter filter)
    {
        var filtered = Filtered(filter);
        if (filtered.Count == 0)
        {
            return 0;
        }

        int timeBest = -1;
        int scoreBest = -1;

        foreach (var v in filtered)
        {
            // -1 marks "not set yet", so the first entry seeds both values. Times 5000 and 4200
            // give 4200.
            timeBest = timeBest == -1 ? v.time : Mathf.Min(timeBest, v.time);
            scoreBest = scoreBest == -1 ? v.score : Mathf.Max(scoreBest, v.score);
        }

        // The mode of the first filtered entry decides the result. Time-scored modes and TimeTrial
        // return the lowest time; other modes return the highest score.
        if ((Globals.Exists && Globals.GameContext.IsTimeScoreMode(filtered[0].mode)) || filtered[0].mode == GameMode.TimeTrial)
            return timeBest;


        return scoreBest;
    }

    public int GetRank(RaceEntryFilter filter)
    {
        var filtered = Filtered(filter);
        int rank = -1;

        foreach (var f in filtered)
        {
            // A lower rank is better. -1 is returned when nothing matches.
            rank = rank == -1 ? f.rank : Mathf.Min(rank, f.rank);
        }
        return rank;
    }

    public int GetMedals(RaceEntryFilter filter, int rank)
    {
        var filtered = Filtered(filter);

        // keyed on tracks
        Dictionary<int, int> medalMap = new Dictionary<int, int>();


        foreach (var f in filtered)
        {
            int rankTmp;
            if (!medalMap.TryGetValue(f.track, out rankTmp))
            {
                rankTmp = f.rank;
            }
            // Only the best rank per track is kept. A track raced at ranks 2 and 1 counts toward
            // rank 1 only.
            medalMap[f.track] = Mathf.Min(rankTmp, f.rank); // use best rank on this track
        }

        int obtained = 0;
        foreach (var v in medalMap.Values)
        {
            if (v == rank)
            {
                ++obtained;
            }
        }

        return obtained;
    }

    public void TimeSpentOnContext(RaceEntryFilter filter, out int count, out int ms)
    {
        count = 0;
        ms = 0;
        foreach (var v in Filtered(filter))
        {
            count += 1;
            // Times are added as int milliseconds.
            ms += v.time;
        }
    }

    List<RaceEntry> Filtered(RaceEntryFilter filter)
    {
        // FindAll returns a new list, which is empty when nothing matches.
        return  _history.entries.FindAll((x) => { return filter.Match(x); });
        
    }


}
