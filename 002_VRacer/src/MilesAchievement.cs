/*
 * Mileage achievement reported in whole kilometres.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MilesAchievement", menuName = "VRacer/Achievement/Mileage", order = 1)]
public class MilesAchievement : AchievementBase
{
    public RaceEntryFilter filter;

    public override int Compute(ProfileStats history)
    {
        // Integer division truncates, so 1999 counts as 1.
        return Globals.Profile.AchievementsToDisplay.mileage / 1000; //meters to KM
    }

    public override string CurrentScore
    {
        get
        {
            // Shows the value capped at MaxValue against the target for the current level.
            return Mathf.Min(_currentValue, MaxValue).ToString() + "km / " + neededValue[_currentLevel].ToString() + "km";
        }
    }
}
