/*
 * Defines the leaderboard service: submitting times or scores per track and mode, reading ranked
 * or XP boards, fetching player data and ghost recordings. Results arrive through callbacks or the
 * onHighScoreUpdated and onXPUpdated events, not return values, so callers must wait for them
 * before using LastReadHighScore.
 */
using System;
using System.Collections.Generic;
using VRacer.Leaderboard;

public interface ILeaderBoardManager {
	bool IsPointLeaderboard { get; }

	bool SubmitScore (string track, string user, float time, LeaderboardMode mode, Action<List<LeaderBoardItem>> callback);
	void ReadLeaderboard (string track, bool friendsOnly, LeaderboardMode mode, int count, Action<List<LeaderBoardItem>> callback, bool aroundUser = true);
	void SubmitXP (string user, int allTimePoints, int finishedRaces);
	void ReadXPLeaderboard (bool friendsOnly, int count);
	void Refresh (GameMode mode, GameType type);
	void GetPlayerData (List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback);
	void PostPlayerPublicData (Action success = null, Action failed = null);

	string CurrentTrack { get; }
	/// <summary>
	/// GetGhost hands one animation controller to its callback, while GetGhosts fills a list the
	/// caller supplies.
	/// </summary>
	void GetGhost (LeaderBoardItem item, Action<BikeAnimationController> callback);
	void GetGhosts (List<BikeAnimationController> result);

	bool GhostSubmissionInProgress { get; }

	float TimeInLeaderboard { get; }

	void Reset ();

	void Init ();

	List<LeaderBoardItem> LastReadHighScore  { get; }

	event Action<List<LeaderBoardItem>> onHighScoreUpdated;
	event Action<List<LeaderBoardItem>> onXPUpdated;
}
