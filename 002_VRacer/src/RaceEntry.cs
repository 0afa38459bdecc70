/*
 * Describes one race result and two packed forms of it. RaceEntrySave stores mode with type, lap
 * count with difficulty, and engine with rank, each pair in one uint; ToRaceEntry unpacks them.
 * Key packs the race setup, but not its date or result, into one int used to group identical
 * setups. The static Convert unpacks a ulong laid out differently, which also carries rank, time
 * and score.
 */
using VRacer.DataModel;
using UnityEngine;
using System;

[Serializable]
public struct RaceEntrySave
{
    public uint modeType;
    public uint lapDifficulty;
    public uint engineRank;
    public uint track;
    public uint date;
    public int time; // ms
    public int score;

    public RaceEntrySave(RaceEntry r)
    {
        date = r.date;
        time = r.time;
        score = r.score;
        track = (uint)r.track;
        // Type sits in the low 4 bits and mode above them. Mode 2 with type 1 packs to 33, which
        // unpacks as 33 >> 4 = 2 and 33 % 16 = 1.
        modeType = ((uint)r.mode << 4) + (uint)r.type;
        // Difficulty gets 3 bits (0..7). Lap 3 with difficulty 2 packs to 26.
        lapDifficulty = (uint)(r.lapCount << 3) + (uint)(r.difficulty);
        // Rank gets the low 4 bits (0..15), and engine sits above.
        engineRank = (uint)(r.engine << 4) + (uint)r.rank;
    }

    public RaceEntry ToRaceEntry()
    {
        return new RaceEntry()
        {
            date = date,
            time = time,
            score = score,
            track = (int)track,
            mode = (GameMode)((int)modeType >> 4),
            type = (GameType)((int)modeType % 16),
            lapCount = (int)lapDifficulty >> 3,
            difficulty = (int)lapDifficulty % 8,
            engine = (int)engineRank >> 4,
            rank = (int)engineRank % 16
        };
    }
};

/// <summary>
    /// To be used as DTO for scoring where we only add what is needed.
    /// </summary>
[Serializable]
public class RaceEntry
{
    public GameMode mode;
    public GameType type;
    public int track;
    public int lapCount;
    public int difficulty;
    public int engine;

    public uint date; // in minutes since 2025/01/01 (UTC), might need to Change in 2130
    public int time; // ms
    public int rank; // Final position in race, in single race, quick race and career.
    public int score; // ms for time trial, points for eliminator

    /// <summary>
    /// Each field takes 4 bits, and track starts at bit 20. Mode 1, type 2 and track 3 give 1 + 32
    /// + 3145728 = 3145761.
    /// </summary>
    public int Key
    {
        get
        {
            // MUST NOT INCLUDE DATE
            return ((int)mode
                + ((int)type << 4)
                + (difficulty << 8)
                + (engine << 12)
                + (lapCount << 16)
                + (track << 20));
        }
    }

    public RaceEntry()
    {
        // Stamps the date as whole minutes since 2025-01-01 UTC.
        date = Time;
    }

    public RaceEntry(GameContext ctx)
    {
   
        // This constructor does not chain to the parameterless one, so date stays 0 here.
        mode = ctx.gameMode;
        type = ctx.gameType;
        // If trackId does not parse, TryParse leaves track at 0.
        int.TryParse(ctx.trackId, out track);
        lapCount = ctx.lapCount;
        difficulty = ctx.difficulty;
        engine = ctx.gearSettingsIndex;
    }

    /// <summary>
    /// Keeps the best of both entries: the lower time and rank, and the higher score.
    /// </summary>
    public void Refresh(RaceEntry newEntry)
    {
        time = Mathf.Min(time, newEntry.time);
        rank = Mathf.Min(rank, newEntry.rank);
        score = Mathf.Max(score, newEntry.score);
    }

    uint Time
    {
        get
        {
            var dt = new DateTime(2025, 1, 1);
            dt = DateTime.SpecifyKind(dt, System.DateTimeKind.Utc);
            return (uint)DateTime.UtcNow.Subtract(dt).TotalMinutes;
        }
    }

    public static RaceEntry Convert(ulong key)
    {
        var r = new RaceEntry();
        Convert(key, r);
        return r;
    }

    /// <summary>
    /// Fields are read from the low bits up: engine 3 bits, difficulty 2, lap 3, track 6, type 3,
    /// mode 3 (4 bits skipped), rank 3, then time and score 20 bits each (at most 1048575). Key 13
    /// gives engine 5 and difficulty 1.
    /// </summary>
    public static void Convert(ulong key, RaceEntry e)
    {
        ulong it = key;
        e.engine = (int)(it % 8);
        it = it >> 3;
        e.difficulty = (int)(it % 4);
        it = it >> 2;
        e.lapCount = (int)(it % 8);
        it = it >> 3;
        e.track = (int)(it % 64);
        it = it >> 6;
        e.type = (GameType)(int)(it % 8);
        it = it >> 3;
        e.mode = (GameMode)(int)(it % 8);
        it = it >> 4;
        e.rank = (int)(it % 8);
        it = it >> 3;
        e.time = (int)(it % 1048576);
        it = it >> 20;
        e.score = (int)(it % 1048576);
    }
}
