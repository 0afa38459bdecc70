/*
 * Achievement value equal to the weekly count from the profile's race history.
 */
using UnityEngine;

[CreateAssetMenuAttribute( fileName = "WeeklyAchievement", menuName = "VRacer/Achievement/Weekly", order = 1 )]
public class WeeklyAchievement : AchievementBase
{
    public RaceEntryFilter filter;
    public override int Compute( ProfileStats history )
    {
        return Globals.Profile.raceHistory.WeeklyCount;
    }
}
