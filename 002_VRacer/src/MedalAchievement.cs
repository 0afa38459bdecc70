/*
 * Achievement value counting the profile's gold medals through a freshly built default race entry
 * filter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MedalAchievement", menuName = "VRacer/Achievement/Medal", order = 1)]

public class MedalAchievement : AchievementBase
{
    public RaceEntryFilter filter;
     
    public override int Compute(ProfileStats history)
    {
        return Globals.Profile.Stats.GoldMedalWon(new RaceEntryFilter());
    }
}
