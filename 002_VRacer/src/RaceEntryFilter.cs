/*
 * Decides whether a RaceEntry meets a set of criteria, where -1 or an empty list means any value.
 * Track, lap count, mode and type are checked first. Quick races then follow per-mode rules, and
 * every other entry must also match engine and difficulty.
 */
using VRacer.DataModel;
using System.Collections.Generic;
using System;

/// <summary>
/// Use to specify all of wich match entry
/// </summary>
[Serializable]
public class RaceEntryFilter
{
    public List<GameMode> mode = new List<GameMode>();
    public List<GameType> type = new List<GameType>();
    public int track = -1;
    public int lapCount = -1;
    public int difficulty = -1;
    /// <summary>
    /// Unlike the other numbers, engine defaults to 0, so a default filter only matches engine 0
    /// unless the quick-race rules skip that check.
    /// </summary>
    public int engine = 0;

    public RaceEntryFilter()
    {
    }

    public RaceEntryFilter(RaceEntry entry)
    {
        mode.Add(entry.mode);
        type.Add(entry.type);
        track = entry.track;
        lapCount = entry.lapCount;
        difficulty = entry.difficulty;
        engine = entry.engine;
    }

    public RaceEntryFilter(int trackId) { track = trackId; }
    public RaceEntryFilter(int trackId, GameType t) { track = trackId; type.Add(t); }

    public bool Match(RaceEntry r)
    {
        bool ret = (track == -1 || track == r.track)
            && (lapCount == -1 || lapCount == r.lapCount)
            && (mode == null || mode.Count == 0 || mode.Contains(r.mode))
            && (type == null || type.Count == 0 || type.Contains(r.type));
        if (!ret)
            return false;

        // In quick races, TimeTrial ignores difficulty and MineAttack ignores both engine and
        // difficulty. FreeForAll never matches. Other modes fall through to the general check.
        if (r.type == GameType.Quick)
        {

            switch (r.mode)
            {
                case GameMode.TimeTrial:
                    return (engine == -1 || engine == r.engine);

                case GameMode.Eliminator:
                case GameMode.Combat:
                    return (engine == -1 || engine == r.engine)                        
                        && (difficulty == -1 || difficulty == r.difficulty);

                case GameMode.MineAttack:
                    return true;

                case GameMode.FreeForAll:
                    return false; // dual mode can only happen in single race
            }

        }

        return (engine == -1 || engine == r.engine)
            && (difficulty == -1 || difficulty == r.difficulty);
    }

    public override string ToString()
    {
        // Only the first mode and type are shown.
        return "tr=" + track + "/lap=" + lapCount + "/eng=" +engine +"/diff="+ difficulty+ "/mode=" + (mode.Count > 0 ? mode[0].ToString() :"all")+ "/type=" + (type.Count > 0?type[0].ToString():"all");
    }
}
