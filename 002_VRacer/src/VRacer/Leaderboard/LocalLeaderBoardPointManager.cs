/*
 * Keeps point leaderboards as JSON files, one per track, where each entry's Time carries points
 * scaled by 1/1000. SubmitScore divides the incoming value by 1000 before storing it through Time,
 * so `data` ends up holding the original points, and the board ranks the highest first.
 * ReadLeaderboard loads the file, ranks it, marks every entry for score display and remembers the
 * user's value, which SubmitScore then compares against. XP entries are read, ranked and written
 * much as on the time board, but without a server-type check or a friends filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using VRacer.Server;

namespace VRacer.Leaderboard
{
	public class LocalLeaderBoardPointManager : LeaderboardBase, ILeaderBoardManager
	{
		[Header("Ctrl+H to remove current user from current leaderboard")]
		public string path = "$gamedata/leaderboard_point_*.json";

		public string ghostLocalPathTemplate = "$gamedata/ghost_$user_$track.ghost";

		private List<LeaderBoardItem> _lastReadHighScore = new List<LeaderBoardItem>();
		private List<LeaderBoardItem> _lastReadXP = new List<LeaderBoardItem>();

		private string ResolvePath(string track)
		{
			return path.Replace("*", track);
		}

		public string CurrentTrack
		{
			get { return _track; }
		}

		public event Action<List<LeaderBoardItem>> onHighScoreUpdated;
		public event Action<List<LeaderBoardItem>> onXPUpdated;

		public List<LeaderBoardItem> LastReadHighScore => _lastReadHighScore;
		public bool IsPointLeaderboard => true;

		void Start()
		{
			path = AssetLocator.ResolvePath(path);
			ghostLocalPathTemplate =
				AssetLocator.ResolvePath(ghostLocalPathTemplate);
		}

		void Update()
		{
			// Editor only: Ctrl+H, with either Control key, removes the user's entries from the
			// current board.
			if (Application.isEditor && Input.GetKeyDown(KeyCode.H))
			{
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
				{
					RemoveScore(Globals.Profile.name);
				}
			}
		}

		public void Init()
		{
		}

		public void Reset()
		{
		}

		public string LocalPath(string user, string trackId)
		{
			return ghostLocalPathTemplate.Replace("$track", trackId).Replace("$user", user);
		}

		public float TimeInLeaderboard
		{
			get { return _timeInLeaderboard; }
		}

		public bool GhostSubmissionInProgress
		{
			// This board never submits ghosts.
			get { return false; }
		}

		public void GetPlayerData(List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback)
		{
		}

		public void PostPlayerPublicData(Action success = null, Action failed = null)
		{
		}

		private float _timeInLeaderboard;
		private string _track;
		private string _user;

		public bool SubmitScore(string track, string user, float time, LeaderboardMode mode,
			Action<List<LeaderBoardItem>> callback)
		{
			// For example, 1234 points become 1.234. Time then stores 1234 in `data`, which
			// Display shows as "1,234".
			var timeFixed = time / 1000f;

			Debug.Log("timeInLeaderboard=" + _timeInLeaderboard + " current score=" + timeFixed);
			// Only Score mode is rejected here: a stored 1.5 (1500 points) rejects a new 1200,
			// because 1.2 is not greater. Other modes fall through to the update.
			if (_timeInLeaderboard > 0)
			{
				if (mode == LeaderboardMode.Score &&
				    _timeInLeaderboard >= timeFixed)
				{
					JLog("Not a new highscore");
					return false;
				}
			}

			bool found = false;
			foreach (var item in _lastReadHighScore)
			{
				if (item.IsUser)
				{
					found = true;
					// The stored value is only ever raised here.
					if (item.Time < timeFixed)
					{
						item.Time = timeFixed;
					}
				}
			}

			if (found == false)
			{
				var item = new LeaderBoardItem(Globals.Profile.userId, user, timeFixed, 0);
				// Score display makes Display show Points instead of a time. ReadLeaderboard does
				// the same for loaded entries.
				item.displayMode = LeaderBoardItemBase.DataType.Score;
				_lastReadHighScore.Add(item);
			}

			// Sorts with the descending comparer, so the highest points get rank 1.
			Sort();
			JLog("SubmitScore: " + user + " " + time);

			_track = track;
			_user = user;
			_timeInLeaderboard = timeFixed;

			JLog("posting new score " + time);
			File.WriteAllText(ResolvePath(track),
				JsonConvert.SerializeObject(_lastReadHighScore, Formatting.Indented));

			callback?.Invoke(_lastReadHighScore);
			onHighScoreUpdated?.Invoke(_lastReadHighScore);

			return true;
		}

		public void ForceSetTrack(string track, string user)
		{
			_track = track;
			_user = user;
		}

		/// <summary>
		/// There is no existence check. A missing file throws, the error is logged, and the
		/// callback is not called.
		/// </summary>
		public void GetGhost(LeaderBoardItem item, Action<BikeAnimationController> callback)
		{
			try
			{
				BikeAnimationController ghost = BikeAnimationController.Decode(File.ReadAllBytes(LocalPath(item.user, _track)));
				ghost.User = item.user;
				callback?.Invoke(ghost);
			}
			catch (Exception e)
			{
				Debug.LogError("Error loading ghost: " + e.Message +
				               " at path=" + LocalPath(item.user, _track));
			}
		}

		/// <summary>
		/// GetGhost is synchronous, so `result` is complete on return.
		/// </summary>
		public void GetGhosts(List<BikeAnimationController> result)
		{
			var selectedGhosts = JMonoSingleton<LeaderBoardService>.Instance.SelectedGhosts;
			JLog("Loading ghosts for time trial, " + selectedGhosts.Count);
			foreach (var item in selectedGhosts)
			{
				GetGhost(item, (ghost) =>
				{
					if (ghost != null)
					{
						result.Add(ghost);
					}
				});
			}
		}

		private void Sort()
		{
			// Descending order puts the highest points at rank 1, with ranks renumbered from 1 to
			// n.
			_lastReadHighScore.Sort(new LeaderBoardItem.Comparer(false));
			for (var i = 0; i < _lastReadHighScore.Count; i++)
			{
				_lastReadHighScore[i].rank = i + 1;
			}
		}

		/// <summary>
		/// Removes the entries for which IsUser holds, then rewrites the file for the service's
		/// current track and notifies listeners.
		/// </summary>
		private void RemoveScore(string user)
		{
			for (var i = 0; i < _lastReadHighScore.Count; i++)
			{
				if (_lastReadHighScore[i].IsUser)
				{
					_lastReadHighScore.RemoveAt(i);
				}
			}

			File.WriteAllText(
				ResolvePath(JMonoSingleton<LeaderBoardService>.Instance.LeaderBoardTrackId),
				JsonConvert.SerializeObject(_lastReadHighScore, Formatting.Indented));
			onHighScoreUpdated?.Invoke(_lastReadHighScore);
		}

		public void ReadLeaderboard(string track, bool friendsOnly, LeaderboardMode mode, int count,
			Action<List<LeaderBoardItem>> callback, bool aroundUser = true)
		{
			JLog("Local read point leaderboard");
			_track = track;
			// -1 means there is no stored value until the loop finds the user's entry.
			_timeInLeaderboard = -1f;
			List<LeaderBoardItem> items = null;

			string path = ResolvePath(track);
			if (File.Exists(path))
			{
				JLog("Reading " + path);
				items = JsonConvert.DeserializeObject<List<LeaderBoardItem>>(
					File.ReadAllText(path));
			}
			else
			{
				Debug.LogWarning("leaderboard not found at " + path);
				items = new List<LeaderBoardItem>();
			}

			_lastReadHighScore = items;
			Sort();
			// Runs after Sort. If several entries match the user, the last one's scaled points
			// become the value SubmitScore compares against.
			foreach (var item in items)
			{
				item.displayMode = LeaderBoardItemBase.DataType.Score;
				if (item.IsUser)
				{
					_timeInLeaderboard = item.Time;
				}
			}

			// The answer arrives after a one-second coroutine delay.
			StartCoroutine(DelayedResponse(_lastReadHighScore, callback));
		}

		private IEnumerator DelayedResponse(List<LeaderBoardItem> list, Action<List<LeaderBoardItem>> callback)
		{
			yield return new WaitForSeconds(1f);
			callback?.Invoke(list);
			onHighScoreUpdated?.Invoke(_lastReadHighScore);
		}

		public void SubmitXP(string user, int allTimePoints, int finishedRaces)
		{
			LeaderBoardItem selfItem = null;
			foreach (var item in _lastReadXP)
			{
				if (item.IsUser)
				{
					selfItem = item;
				}
			}

			// A missing entry is added with rank 0 and the finished races in `details[0]`. An
			// existing entry is updated in place.
			if (selfItem == null)
			{
				selfItem = new LeaderBoardItem(Globals.Profile.userId, user, allTimePoints, 0, new int[] { finishedRaces, 0, 0 });
				_lastReadXP.Add(selfItem);
			}
			else
			{
				selfItem.data = allTimePoints;
				selfItem.FinishedRaces = finishedRaces;
			}

			File.WriteAllText(ResolvePath("xp"), JsonConvert.SerializeObject(_lastReadXP, Formatting.Indented));
			onXPUpdated?.Invoke(_lastReadXP);
		}

		/// <summary>
		/// The whole XP file is ranked, and neither friendsOnly nor count changes the result.
		/// </summary>
		public void ReadXPLeaderboard(bool friendsOnly, int count)
		{
			string path = ResolvePath("xp");
			if (File.Exists(path))
			{
				_lastReadXP = JsonConvert.DeserializeObject<List<LeaderBoardItem>>(
					File.ReadAllText(path));
			}
			else
			{
				Debug.LogWarning("leaderboard not found at " + path);
				_lastReadXP = new List<LeaderBoardItem>();
			}

			// Descending order puts the most points at rank 1.
			_lastReadXP.Sort(new LeaderBoardItem.Comparer(false));
			for (var i = 0; i < _lastReadXP.Count; i++)
			{
				_lastReadXP[i].rank = i + 1;
			}

			StartCoroutine(DelayedXPResponse(_lastReadXP));
		}

		private IEnumerator DelayedXPResponse(List<LeaderBoardItem> list)
		{
			yield return new WaitForSeconds(1f);
			onXPUpdated?.Invoke(list);
		}
	}
}
