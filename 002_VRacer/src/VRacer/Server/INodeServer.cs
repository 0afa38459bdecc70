/*
 * Declares the game server client: connection state and events, then callback-based requests.
 * These cover livery grants, track and stats leaderboards, ghost replays listed per track and
 * fetched by document id, player data, and publishing, listing, play notices and star ratings for
 * custom tracks.
 */
using Livery;
using System;
using System.Collections.Generic;
using VRacer.Leaderboard;
using VRacer.TrackEditor;

namespace VRacer.Server
{
	public interface INodeServer
	{
		bool Connected { get; }
        event Action OnConnected;
        event Action OnConnectionFailed;

		string UserId { get; }
		void TryConnect(string user, string username);

		void CheckGrants(Action<List<CompressedLivery>> callback);
		void ReadLeaderboard(string trackId, Action<List<LeaderBoardItem>> callback);
		void ReadLeaderboardTop(string trackId, Action<List<LeaderBoardItem>> callback);
		void ReadStatsLeaderboard(string type, Action<List<LeaderBoardItem>> callback);
		/// <summary>
		/// Posts a score for a track; the callback receives a list of leaderboard items.
		/// </summary>
		void PostLeaderboard(string trackId, int score, Action<List<LeaderBoardItem>> callback);
		void PostGhost(string _id, string trackId, int time, string replay, Action callback);
		void GetGhostList(string trackId, Action<List<GhostEntry>> callback);
		void GetGhosts(List<string> docIdList, Action<List<GhostData>> callback);
		/// <summary>
		/// The data argument is optional and defaults to null.
		/// </summary>
		void PostPlayerData(PostPlayerData.SendData data = null);
		void Publish(CustomTrackFormat track, Action<string> callback);
		void GetCustomTracks(GetCustomTracks.Type type, Action<List<CustomTrackDesc>> callback);
		void NotifyPlayedCustomTrack(string trackId);
		void RateCustomTrack(string trackId, int stars, bool newVote);
	}
}
