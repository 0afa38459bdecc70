/*
 * Achievement value read as the hit count from the profile's displayed achievement stats.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Hits", menuName = "VRacer/Achievement/Hits", order = 1)]
public class HitsAchievement : AchievementBase
{
    public RaceEntryFilter filter;

    public override int Compute(ProfileStats history)
    {
        return Globals.Profile.AchievementsToDisplay.hits;
    }
}
