/*
 * Static shortcuts to the career badge list and the rank progression taken from Globals.Settings;
 * the rank methods only forward to ProgressionToUse.
 */
using UnityEngine;
using VRacer.DataModel;

public static class Ranking
{
    public static Texture2D GetMyBadge()
    {
        return GetBadge( Globals.Profile.raceHistory.careerBadge );
    }

    public static Texture2D GetBadge( int careerBadge )
    {
        var career = Globals.Settings.CareerToUse;

        // Any index outside the career list, negative ones included, yields no badge (null).
        if ( careerBadge >= 0 && careerBadge < career.Count )
            return career[ careerBadge ].badge;

        return null;
    }

    public static void GetRank( int xp, out int rank, out float progress, out int remainingXpForNextRank )
    {
        Globals.Settings.ProgressionToUse.GetRank( xp, out rank, out progress, out remainingXpForNextRank );
    }

    public static int GetXPForRank( int rank )
    {
        return Globals.Settings.ProgressionToUse.GetXPForRank( rank );
    }

    public static int GetPlayerRank()
    {
        return Globals.Settings.ProgressionToUse.GetPlayerRank();
    }
}
