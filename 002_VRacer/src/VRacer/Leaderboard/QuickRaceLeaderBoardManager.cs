/*
 * Keeps an in-memory leaderboard for quick races. Each submitted score is appended, the table is
 * re-sorted and re-ranked, and the whole list goes to the callback and then to onHighScoreUpdated.
 * Nothing is sent to a server. Reads return the current list whatever the track or mode, and Reset
 * starts an empty table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.Leaderboard
{
    public class QuickRaceLeaderBoardManager : LeaderboardBase, ILeaderBoardManager
    {
        public event Action<List<LeaderBoardItem>> onHighScoreUpdated;
        public event Action<List<LeaderBoardItem>> onXPUpdated;

        public List<LeaderBoardItem> LastReadHighScore
        {
            get { return _highScore; }
        }

        string _track;
        public string CurrentTrack
        {
            get { return _track; }
        }

        public bool IsPointLeaderboard
        {
            get { return false; }
        }

        public float TimeInLeaderboard
        {
            get { return -1f; }
        }

        public bool GhostSubmissionInProgress
        {
            get { return false; }
        }

        List<LeaderBoardItem> _highScore = new List<LeaderBoardItem>();
        public void Init()
        {

        }

        public void Reset()
        {
            _highScore = new List<LeaderBoardItem>();
        }

        public void GetPlayerData(List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback)
        {

        }

        public void PostPlayerPublicData(Action success = null, Action failed = null)
        {

        }

        /// <summary>
        /// Returns false even though the score is stored. The row id is the profile's userId when
        /// user matches the profile name, otherwise the name itself. There is no best-only
        /// filtering, so repeated submissions add repeated rows.
        /// </summary>
        public bool SubmitScore(string track, string user, float time, LeaderboardMode mode, Action<List<LeaderBoardItem>> callback)
        {
            _track = track;
            _highScore.Add(new LeaderBoardItem(Globals.Profile.name == user ? Globals.Profile.userId : user, user, time, 0, 0));
            Sort();
            if (callback != null) callback(_highScore);
            if (onHighScoreUpdated != null) onHighScoreUpdated(_highScore);
            return false;
        }

        public void ReadLeaderboard(string track, bool friendsOnly, LeaderboardMode mode, int count, Action<List<LeaderBoardItem>> callback, bool aroundUser = true)
        {
            if (callback != null) callback(_highScore);
            if (onHighScoreUpdated != null) onHighScoreUpdated(_highScore);
        }

        public void GetGhost(LeaderBoardItem item, Action<BikeAnimationController> callback)
        {
            throw new NotImplementedException();
        }

        public void GetGhosts(List<BikeAnimationController> result)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ranks are reassigned after every sort: three entries get 1, 2 and 3 in comparer order.
        /// </summary>
        void Sort()
        {
            _highScore.Sort(new LeaderBoardItem.Comparer(true));

            for (int i = 0; i < _highScore.Count; i++)
            {
                _highScore[i].rank = i + 1;
            }
        }

        public void SubmitXP(string user, int allTimePoints, int finishedRaces)
        {

        }

        public void ReadXPLeaderboard(bool friendsOnly, int count)
        {

        }
    }
}
