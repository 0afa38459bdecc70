/*
 * Serves a leaderboard from the public list field with no network or storage. Reads and
 * submissions hand that same list to the callback, and SubmitScore also raises onHighScoreUpdated.
 * TimeInLeaderboard is a constant 12.345. The single-ghost read, the ghost list read, the XP read
 * and GhostSubmissionInProgress all throw NotImplementedException, so callers must not touch them.
 */
using System;
using System.Collections.Generic;

namespace VRacer.Leaderboard
{
    public class UnitTestLeaderBoardManager : LeaderboardBase, ILeaderBoardManager
    {
        /// <summary>
        /// Returned as-is by LastReadHighScore, ReadLeaderboard and SubmitScore, and never changed
        /// inside this class. It is null until assigned from outside.
        /// </summary>
        public List<LeaderBoardItem> list;

        string _track;
        public string CurrentTrack
        {
            get { return _track; }
        }

        public bool GhostSubmissionInProgress
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public List<LeaderBoardItem> LastReadHighScore
        {
            get
            {
                return list;
            }
        }

        public float TimeInLeaderboard
        {
            get
            {
                return 12.345f;
            }
        }


        public event Action<List<LeaderBoardItem>> onHighScoreUpdated;
        public event Action<List<LeaderBoardItem>> onXPUpdated;

        public void GetGhost(LeaderBoardItem item, Action<BikeAnimationController> callback)
        {
            throw new NotImplementedException();
        }

        public void GetPlayerData(List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback)
        {

        }

        public void PostPlayerPublicData(Action success = null, Action failed = null)
        {

        }

        public void GetGhosts(List<BikeAnimationController> result)
        {
            throw new NotImplementedException();
        }

        public void Init()
        {

        }

        /// <summary>
        /// Unlike SubmitScore, this raises no onHighScoreUpdated event.
        /// </summary>
        public void ReadLeaderboard(string track, bool friendsOnly, LeaderboardMode mode, int count, Action<List<LeaderBoardItem>> callback, bool aroundUser = true)
        {
            if (callback != null) callback(list);
        }

        public void ReadXPLeaderboard(bool friendsOnly, int count)
        {
            throw new NotImplementedException();
        }

        public void Reset()
        {

        }

        public bool IsPointLeaderboard
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always reports success and ignores its arguments; the submitted score is not added to
        /// list.
        /// </summary>
        public bool SubmitScore(string track, string user, float time, LeaderboardMode mode, Action<List<LeaderBoardItem>> callback)
        {
            if (callback != null) callback(list);
            if (onHighScoreUpdated != null) onHighScoreUpdated(list);
            return true;
        }

        public void SubmitXP(string user, int allTimePoints, int finishedRaces)
        {

        }
    }
}
