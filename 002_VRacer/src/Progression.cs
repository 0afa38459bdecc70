/*
 * Converts race results into XP and credits, and XP into a player rank. Single-player rewards add
 * a per-rank bonus to a base amount and scale the sum by difficulty; multiplayer rewards scale a
 * per-rank amount by a class multiplier. Rank thresholds grow by a widening range, and GetRank
 * searches them to give the rank, the progress within it and the XP still needed.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

[CreateAssetMenu(fileName = "Progression", menuName = "VRacer/Progression", order = 1)]
public class Progression : ScriptableObject
{
    [Header("XP")]
    public int xpPerRace;
    public int[] xpRank;
    public float[] xpDifficulty;
    public int[] xpPerRaceMulti;
    public float[] xpCreditMultiCCmultiplier;

    [Space(20)]
    [Header("CREDITS")]
    public int creditsPerRace;
    public int[] creditsRank;
    public float[] creditsDifficulty;
    public int[] creditsPerRaceMulti;

    public int GetXP(int rank, int difficulty)
    {
        // Rank is 1-based, and ranks past the bonus table get only the base: base 100, bonus 50
        // and multiplier 1.5 give round(150 × 1.5) = 225.
        return Mathf.RoundToInt(( xpPerRace + (( rank - 1 < xpRank.Length ) ? xpRank[rank - 1] : 0 )) * xpDifficulty[difficulty]);
    }

    public int GetCredits(int rank, int difficulty)
    {
        return Mathf.RoundToInt(( creditsPerRace + (( rank - 1 < creditsRank.Length ) ? creditsRank[rank - 1] : 0 )) * creditsDifficulty[difficulty]);
    }

    public int GetXPMulti(int rank, int cc)
    {
        // Rank must be 1-based and within the per-rank table, which has no fallback here.
        return Mathf.RoundToInt(( xpPerRaceMulti[rank - 1] * xpCreditMultiCCmultiplier[cc] ));
    }

    public int GetCreditsMulti(int rank, int cc)
    {
        return Mathf.RoundToInt(( creditsPerRaceMulti[rank - 1] * xpCreditMultiCCmultiplier[cc] ));
    }

    public UnlockedMode GetUnlockedModeForRank( int i )
    {
        // Returns the first mode whose rank matches exactly, or null when none does.
        foreach( var mode in modes )
        {
            if( mode.rank == i )
            {
                return mode;
            }
        }

        return null;
    }

    [Header("Mode Unlocking")]
    public List<UnlockedMode> modes = new List<UnlockedMode>();

    [ContextMenu("Sort")]
    void Sort()
    {
        modes.Sort( ( x, y ) =>
        {
            return x.rank.CompareTo( y.rank );
        } );
    }

    [Header("RANKING")]
    [Tooltip("for each new rank, add spacing to range, and replace spacing by spacing*spacingFactor")]
    public int spacing = 100;
    public int range = 100;
    public float spacingFactor = 1.05f;
    public void GetRank(int xp, out int rank, out float progress, out int remainingXpForNextRank)
    {
        rank = 0;
        // Finds the first threshold above xp and steps back one, so xp must be at least 0. With
        // the defaults the thresholds are 0, 100, 300 and 600; xp 450 gives rank 2, progress 0.5
        // and 150 remaining.
        while (GetXPForRank(rank) <= xp)
        {
            rank++;
        }
        rank--;
        int minXP = GetXPForRank(rank);
        int maxXP = GetXPForRank(rank + 1);
        remainingXpForNextRank = maxXP - xp;
        progress = (float)(xp - minXP) / (float)(maxXP - minXP);
    }

    public int GetXPForRank(int rank)
    {
        int incrementalRange = range;
        int incrementalSpacing = spacing;
        int sum = 0;
        for (int i = 0; i < rank; i++)
        {
            sum += incrementalRange;

            incrementalRange += incrementalSpacing;
            incrementalSpacing = Mathf.RoundToInt(incrementalSpacing * spacingFactor);

        }
        // Rounds the threshold down to a multiple of 100, so 605 becomes 600.
        return 100 * (sum / 100);
    }

    public int GetPlayerRank()
    {
        GetRank(Globals.Profile.raceHistory.xp, out int rank, out float p, out int remainingXpForNextRank);
        return rank;
    }
}
