/*
 * Builds a per-profile copy of the achievement list by instantiating the list asset and each
 * achievement, initializing each against the given stats, then sorting by progress.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementList", menuName = "VRacer/Achievement/AchievementList", order = 1)]
public class AchievementList : ScriptableObject
{
	public List<AchievementBase> list;

	public AchievementList Clone(ProfileStats stats)
	{
		AchievementList achievementList = Object.Instantiate(this);
		for (int i = 0; i < achievementList.list.Count; i++)
		{
			achievementList.list[i] = Object.Instantiate(achievementList.list[i]);
			achievementList.list[i].Init(stats);
		}
		achievementList.SortByProgress();
		return achievementList;
	}

	public void SortByProgress()
	{
		// Descending order; finished achievements have progress -1, so they sort after every
		// unfinished one.
		list.Sort((AchievementBase x, AchievementBase y) => y.Progress.CompareTo(x.Progress));
	}
}
