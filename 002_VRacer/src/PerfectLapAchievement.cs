/*
 * Achievement value read as the perfect-lap count from the profile's displayed achievement stats.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "PerfectLap", menuName = "VRacer/Achievement/PerfectLap", order = 1)]

public class PerfectLapAchievement : AchievementBase
{
    public override int Compute(ProfileStats history)
    {
        return Globals.Profile.AchievementsToDisplay.perfectLaps;
    }
}
