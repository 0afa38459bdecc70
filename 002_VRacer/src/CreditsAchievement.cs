/*
 * Achievement value taken as the all-time credit total in the profile's race history, independent
 * of the passed history.
 */
using Meltetor;
using UnityEngine;
using VRacer;
using VRacer.UI.View;

[CreateAssetMenu(fileName = "CreditsAchievement", menuName = "VRacer/Achievement/Credits", order = 1)]
public class CreditsAchievement : AchievementBase
{
    public RaceEntryFilter filter;

    public override int Compute( ProfileStats history )
    {
        return Globals.Profile.raceHistory.allTimeCredits;
    }
}
