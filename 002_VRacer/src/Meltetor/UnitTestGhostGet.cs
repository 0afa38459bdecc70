/*
 * Editor test harness whose context-menu action runs the leaderboard manager's opponent selection
 * on the set entries, time, maximum count and weekly flag, storing the chosen ghosts in the result
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.Leaderboard;

namespace Meltetor {

public class UnitTestGhostGet : JMonoBehaviour {
	public NodeServerLeaderBoardManager leaderboardManager;
	public List<GhostEntry> entries;
	public int maxGhostCount;
	public int myTime;
	
	
	[Header ("Result")]
	public List<string> ghosts = new List<string> ();
	public bool weekly;

	[ContextMenu("TEst")]
	void Test () {
		ghosts = leaderboardManager.SelectOpponents (entries, myTime, maxGhostCount, weekly);	
	}

	
}

}
