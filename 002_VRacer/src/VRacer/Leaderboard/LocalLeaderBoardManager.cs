/*
 * Keeps time leaderboards as JSON files, one per track, and stores ghost replays as files beside
 * them. ReadLeaderboard loads or seeds a board, sorts it, remembers the track and the current
 * user's time, and answers after a one-second coroutine delay. SubmitScore compares against that
 * remembered time to reject results that don't improve it, updates or adds the user's entry,
 * rewrites the file and raises onHighScoreUpdated. In Time mode it also hands SaveGhost to the
 * opponent manager, which writes the replay to a file named from `_user` and `_track`. The XP
 * board follows the same read, update and write cycle through `_lastReadXP`.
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
	public class LocalLeaderBoardManager : LeaderboardBase, ILeaderBoardManager
	{
		[Header("Ctrl+H to remove current user from current leaderboard")]
		public string path = "$gamedata/leaderboard_*.json";

		public string ghostLocalPathTemplate = "$gamedata/ghost_$user_$track.ghost";

		public List<string> friendsList;

		private List<LeaderBoardItem> _lastReadHighScore = new List<LeaderBoardItem>();
		private List<LeaderBoardItem> _lastReadXP = new List<LeaderBoardItem>();

		/// <summary>
		/// For example, track "t1" gives ".../leaderboard_t1.json". The XP board passes "xp".
		/// </summary>
		public string ResolvePath(string track)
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
		public bool IsPointLeaderboard => false;

		void Start()
		{
			// If the resolved gamedata folder is missing, a gamedata folder is created under
			// persistentDataPath and substituted into both templates before the remaining tokens
			// are resolved.
			string saveFileLocation = AssetLocator.ResolvePath("$gamedata");
			if (Directory.Exists(saveFileLocation) == false)
			{
				saveFileLocation = Application.persistentDataPath + "/gamedata";
				Directory.CreateDirectory(saveFileLocation);
				path = path.Replace("$gamedata", saveFileLocation);
				ghostLocalPathTemplate =
					ghostLocalPathTemplate.Replace("$gamedata", saveFileLocation);
			}

			path =
				AssetLocator.ResolvePath(path);
			ghostLocalPathTemplate =
				AssetLocator.ResolvePath(ghostLocalPathTemplate);
		}

		public void Init()
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// For example, user "u1" on track "t1" gives ".../ghost_u1_t1.ghost".
		/// </summary>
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
			get { return _ghostSubmissionInProgress; }
		}

		public void GetPlayerData(List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback)
		{
		}

		public void PostPlayerPublicData(Action success = null, Action failed = null)
		{
		}

		private float _timeInLeaderboard;
		private bool _ghostSubmissionInProgress;

		public bool SubmitScore(string track, string user, float time, LeaderboardMode mode,
			Action<List<LeaderBoardItem>> callback)
		{
			// `_timeInLeaderboard` is 0 before any read and -1 after a read that found no user
			// entry, so the check only runs when a stored result exists. With a stored 61.5, a
			// Time-mode 62.0 returns false.
			if (_timeInLeaderboard > 0)
			{
				if ((mode == LeaderboardMode.Time && _timeInLeaderboard <= time) ||
				    (mode == LeaderboardMode.Score && _timeInLeaderboard >= time))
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
					// The stored time is only ever lowered here.
					if (item.Time > time)
					{
						item.Time = time;
					}
				}
			}

			if (found == false)
			{
				// Rank 0 is a placeholder until Sort renumbers the board.
				_lastReadHighScore.Add(new LeaderBoardItem(Globals.Profile.userId, user, time, 0));
			}

			Sort();
			JLog("SubmitScore: " + user + " " + time);

			_track = track;
			_user = user;
			_timeInLeaderboard = time;
			// The flag stays set until SaveGhost runs.
			_ghostSubmissionInProgress = true;

			if (mode == LeaderboardMode.Time)
			{
				// SaveGhost is passed as the callback that receives the replay bytes.
				JMonoSingleton<OpponentManager>.Instance.OptimizeCurrentAnimation(SaveGhost);
			}

			// The whole cached board is written, so the file matches what was last read, including
			// any friends filter.
			File.WriteAllText(ResolvePath(track),
				JsonConvert.SerializeObject(_lastReadHighScore, Formatting.Indented));

			callback?.Invoke(_lastReadHighScore);
			onHighScoreUpdated?.Invoke(_lastReadHighScore);

			return true;
		}

		private string _track;
		private string _user;

		public void ForceSetTrack(string track, string user)
		{
			_track = track;
			_user = user;
		}

		/// <summary>
		/// The file name uses `_user` and `_track` as they are when this callback runs. A later
		/// ReadLeaderboard or ForceSetTrack changes that name.
		/// </summary>
		private void SaveGhost(byte[] data)
		{
			_ghostSubmissionInProgress = false;
			Debug.Log("saved ghost to " + LocalPath(_user, _track));
			File.WriteAllBytes(LocalPath(_user, _track), data);
		}

		public void GetGhost(LeaderBoardItem item, Action<BikeAnimationController> callback)
		{
			var path = LocalPath(item.user, _track);
			// A missing file returns without calling the callback.
			if (File.Exists(path) == false) return;

			try
			{
				BikeAnimationController ghost = BikeAnimationController.Decode(File.ReadAllBytes(path));
				ghost.User = item.user;
				callback?.Invoke(ghost);
			}
			catch (Exception e)
			{
				Debug.LogError("Error loading ghost: " + e.Message +
				               " at path=" + path);
			}
		}

		/// <summary>
		/// GetGhost reads synchronously, so `result` is filled by the time this returns.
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

		/// <summary>
		/// Ascending order puts the lowest time at rank 1, and ranks are renumbered from 1 to n.
		/// </summary>
		private void Sort()
		{
			_lastReadHighScore.Sort(new LeaderBoardItem.Comparer());
			for (var i = 0; i < _lastReadHighScore.Count; i++)
			{
				_lastReadHighScore[i].rank = i + 1;
			}
		}

		/// <summary>
		/// Drops the entries for which IsUser holds, then rewrites the file for the service's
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
			JLog("Local read leaderboard");
			_track = track;
			// -1 means the user has no stored time until the loop below finds one.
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
				Globals.GameContext.InitChallengeGoals(Globals.TrackDescData);

				// Sample opponents start at the track's first challenge goal in milliseconds, each
				// 1589 ms slower; a goal of 60000 gives 60.000, 61.589, 62.178 and so on. Off a
				// known track (a board read from the menu), the context's fallback goal.
				VRacer.DataModel.TrackDesc desc = Globals.TrackDescData.GetTrackById(Globals.GameContext.trackId);
				int goal = desc != null ? desc.GetChallengeGoals(true)[0] : Globals.GameContext.challengeGoals[0];

				// Each sample opponent's id equals its name, so none of them counts as the user.
				for (var i = 0; i < 6; i++)
				{
					var name = JMonoSingleton<OpponentManager>.Instance.opponentNames[i];
					var item = new LeaderBoardItem(name, name, (goal + i * 1589) * 0.001f, 0);
					items.Add(item);
				}
			}

			if (friendsOnly)
			{
				// Iterating backwards keeps RemoveAt from shifting entries that haven't been
				// visited yet. Names are lowercased before lookup, so `friendsList` must hold
				// lowercase names.
				for (var i = items.Count - 1; i >= 0; i--)
				{
					if (friendsList.Contains(items[i].user.ToLower()) == false)
					{
						items.RemoveAt(i);
					}
				}
			}

			// The filtered list becomes the cached board that SubmitScore later updates and
			// writes.
			_lastReadHighScore = items;
			Sort();

			foreach (var item in items)
			{
				// If several entries match, the last one's time wins.
				if (item.IsUser)
				{
					_timeInLeaderboard = item.Time;
				}
			}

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
			if (Globals.ServerType == ServerType.ZMVR)
			{
				return;
			}

			LeaderBoardItem selfItem = null;
			foreach (var item in _lastReadXP)
			{
				if (item.IsUser)
				{
					selfItem = item;
				}
			}

			if (selfItem == null)
			{
				// Uses the data constructor, with the finished races stored in `details[0]`.
				selfItem = new LeaderBoardItem(Globals.Profile.userId, user, allTimePoints, 0, new int[] { finishedRaces, 0, 0 });
				_lastReadXP.Add(selfItem);
			}
			else
			{
				selfItem.data = allTimePoints;
				selfItem.FinishedRaces = finishedRaces;
			}

			// The whole XP board is saved to the file that ResolvePath("xp") names.
			File.WriteAllText(ResolvePath("xp"), JsonConvert.SerializeObject(_lastReadXP, Formatting.Indented));
			onXPUpdated?.Invoke(_lastReadXP);
		}

		public void ReadXPLeaderboard(bool friendsOnly, int count)
		{
			if (Globals.ServerType == ServerType.ZMVR)
			{
				return;
			}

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

			if (friendsOnly)
			{
				for (var i = _lastReadXP.Count - 1; i >= 0; i--)
				{
					if (friendsList.Contains(_lastReadXP[i].user.ToLower()) == false)
					{
						_lastReadXP.RemoveAt(i);
					}
				}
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
