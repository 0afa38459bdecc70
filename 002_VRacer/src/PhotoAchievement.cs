/*
 * Achievement value read as the number of photos shared, from the profile's displayed achievement
 * stats.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PhotoAchievement", menuName = "VRacer/Achievement/Photo", order = 1)]

public class PhotoAchievement : AchievementBase
{
    public override int Compute( ProfileStats history )
    {
        return Globals.Profile.AchievementsToDisplay.photosShared;
    }
}
