/*
 * Achievement value equal to the number of entries in the profile's purchased list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LiveryAchievement", menuName = "VRacer/Achievement/Livery", order = 1)]
public class LiveryAchievement : AchievementBase
{
    public override int Compute(ProfileStats history)
    {
        return Globals.Profile.purchased.Count;
    }
}
