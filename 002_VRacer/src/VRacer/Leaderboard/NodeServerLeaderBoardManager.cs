/*
 * Connects the game's leaderboard interface to a node server service found through JServices. It
 * reads and posts track scores, caches the last list read and the player's own value, and uploads
 * and downloads ghost replays. Server calls answer through callbacks, and each result callback
 * does three things in order: it replaces _lastReadHighScore, copies the time of the item flagged
 * IsUser into _timeInLeaderboard, then calls the caller's callback and onHighScoreUpdated. Posting
 * a time-mode score also starts a ghost upload chain: OpponentManager compresses the replay, then
 * SaveGhost, a ghost list fetch, DecideOnUploadingGhost and Post. Loading opponents runs
 * GetGhosts, SelectOpponentGhosts and SelectOpponents, then appends decoded ghosts to the caller's
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VRacer.Leaderboard
{
    public class NodeServerLeaderBoardManager : LeaderboardBase, ILeaderBoardManager
    {
        bool _ghostSubmissionInprogress;

        public bool GhostSubmissionInProgress
        {
            get { return _ghostSubmissionInprogress; }
        }

        public List<LeaderBoardItem> LastReadHighScore
        {
            get { return _lastReadHighScore; }
        }

        /// <summary>
        /// Reassigned to whatever list a server reply delivers. It starts empty so
        /// LastReadHighScore has a list before the first read.
        /// </summary>
        List<LeaderBoardItem> _lastReadHighScore = new List<LeaderBoardItem>();

        string _track;
        public string CurrentTrack
        {
            get { return _track; }
        }

        [SerializeField]
        bool _postFromEditor;

        [Header("Debug")]
        [SerializeField]
        float _timeInLeaderboard = 0;

        /// <summary>
        /// Base64 of the compressed ghost, kept between SaveGhost and the later Post. DisposedGhost
        /// nulls it when an upload finishes or is skipped.
        /// </summary>
        string _ghostData;

        public float TimeInLeaderboard
        {
            get
            {
                return _timeInLeaderboard;
            }
        }

        /// <summary>
        /// True only when running in the Unity editor with _postFromEditor unchecked. It blocks
        /// both score and ghost submission.
        /// </summary>
        bool ShouldntPost
        {
            get { return Application.isEditor && !_postFromEditor; }
        }

        /// <summary>
        /// The cached best in whole milliseconds, e.g. 61.234 becomes 61234. A cached -1 gives
        /// -1000, which SelectOpponents takes as no time.
        /// </summary>
        protected int IntTime
        {
            get
            {
                return Mathf.RoundToInt(_timeInLeaderboard * 1000f);
            }
        }

        public event Action<List<LeaderBoardItem>> onHighScoreUpdated;
        public event Action<List<LeaderBoardItem>> onXPUpdated;

        public void Init()
        {

        }

        public bool IsPointLeaderboard
        {
            get
            {
                return Globals.GameMode == GameMode.MineAttack;
            }
        }

        /// <summary>
        /// Without a connected server it hands back an empty list immediately and leaves
        /// _timeInLeaderboard unchanged. aroundUser picks between the user-centred read and the
        /// top-of-table read. friendsOnly, mode and count are not used here.
        /// </summary>
        public void ReadLeaderboard(string track, bool friendsOnly, LeaderboardMode mode, int count, Action<List<LeaderBoardItem>> callback, bool aroundUser = true)
        {
            Init();
            _track = track;

            if (!JServices.Exists<VRacer.Server.INodeServer>() || !JServices.Get<VRacer.Server.INodeServer>().Connected)
            {
                _lastReadHighScore = new List<LeaderBoardItem>();
                if (callback != null) callback(_lastReadHighScore);
                if (onHighScoreUpdated != null) onHighScoreUpdated(_lastReadHighScore);
                return;
            }

            // Set before the reply arrives so an earlier best does not survive when the reply has
            // no user item.
            _timeInLeaderboard = -1;

            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                if (aroundUser)
                {
                    JServices.Get<VRacer.Server.INodeServer>().ReadLeaderboard(track, (List<LeaderBoardItem> x) =>
                    {
                        _lastReadHighScore = x;

                        // If several items are flagged IsUser, the last one wins.
                        foreach (LeaderBoardItem item in _lastReadHighScore)
                        {
                            if (item.IsUser)
                            {
                                _timeInLeaderboard = item.Time;
                            }
                        }
                        if (callback != null) callback(_lastReadHighScore);
                        if (onHighScoreUpdated != null) onHighScoreUpdated(_lastReadHighScore);
                    });
                }
                else
                {
                    JServices.Get<VRacer.Server.INodeServer>().ReadLeaderboardTop(track, (List<LeaderBoardItem> x) =>
                    {
                        _lastReadHighScore = x;

                        foreach (LeaderBoardItem item in _lastReadHighScore)
                        {
                            if (item.IsUser)
                            {
                                _timeInLeaderboard = item.Time;
                            }
                        }
                        if (callback != null) callback(_lastReadHighScore);
                        if (onHighScoreUpdated != null) onHighScoreUpdated(_lastReadHighScore);
                    });
                }
            }
        }
        public void GetPlayerData(List<string> playerIds, Action<List<LeaderBoardPlayerData>> callback)
        {
        }

        public void PostPlayerPublicData(Action success = null, Action failed = null)
        {
            Init();
            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                JServices.Get<VRacer.Server.INodeServer>().PostPlayerData(null);
            }
        }

        public void Reset()
        {

        }

        /// <summary>
        /// Returns false when blocked in the editor, when offline, or when the value does not beat
        /// the cached best. Returns true as soon as the post is sent, before any reply. The cached
        /// best is overwritten at once, so the ghost chain below computes IntTime from this run.
        /// </summary>
        public bool SubmitScore(string track, string user, float time, LeaderboardMode mode, Action<List<LeaderBoardItem>> callback)
        {
            Init();


            if (ShouldntPost)
            {
                JLog("No score submit from editor");
                return false;
            }

            if (!JServices.Exists<VRacer.Server.INodeServer>() || !JServices.Get<VRacer.Server.INodeServer>().Connected)
            {
                JLog("Not logged in");
                return false;
            }

            // Time mode treats lower as better: a cached 62.5 rejects 63.0 and 62.5 but accepts
            // 61.9. Score mode treats higher as better.
            if (_timeInLeaderboard > 0)
            {
                if (mode == LeaderboardMode.Time && _timeInLeaderboard <= time ||
                    mode == LeaderboardMode.Score && _timeInLeaderboard >= time)
                {
                    JLog("Not a new highscore");
                    return false;
                }
            }

            _timeInLeaderboard = time;


            // Only time-mode runs record a ghost; other modes drop any pending ghost data.
            if (mode == LeaderboardMode.Time)
            {
                OpponentManager.Instance.OptimizeCurrentAnimation(SaveGhost);
            }
            else
            {
                DisposedGhost();
            }

            // Time mode posts milliseconds (61.9 becomes 61900). Score mode posts the value
            // rounded to an integer (1234.6 becomes 1235).
            int intTime = mode == LeaderboardMode.Time ? Mathf.RoundToInt(time * 1000f) : Mathf.RoundToInt(time);

            JLog("posting new score " + time);
            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                JServices.Get<VRacer.Server.INodeServer>().PostLeaderboard(track, intTime, (List<LeaderBoardItem> x) =>
                {
                    _lastReadHighScore = x;

                    foreach (LeaderBoardItem item in _lastReadHighScore)
                    {
                        if (item.IsUser)
                        {
                            _timeInLeaderboard = item.Time;
                        }
                    }
                    if (callback != null) callback(_lastReadHighScore);
                    if (onHighScoreUpdated != null) onHighScoreUpdated(_lastReadHighScore);

                });
                return true;
            }

            return true;
        }

        public void GetGhost(LeaderBoardItem item, Action<BikeAnimationController> callback)
        {
        }

        /// <summary>
        /// The list handed to GetGhosts. The download callback reads this field when it runs, so it
        /// appends to whichever list the latest GetGhosts call stored.
        /// </summary>
        List<BikeAnimationController> _tmpResult;
        /// <summary>
        /// Returns at once. result is filled only after both the ghost list and the chosen ghosts
        /// arrive. It stays unchanged when offline, when the server lists no ghosts, or when the
        /// ghost count is zero.
        /// </summary>
        public void GetGhosts(List<BikeAnimationController> result)
        {
            Init();

            if (!JServices.Exists<VRacer.Server.INodeServer>() || !JServices.Get<VRacer.Server.INodeServer>().Connected)
            {
                return;
            }

            JLog("GetGhostList " + _track);

            _tmpResult = result;

            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                // The track is the one from the last ReadLeaderboard call; SubmitScore does not
                // set _track.
                JServices.Get<VRacer.Server.INodeServer>().GetGhostList(_track, SelectOpponentGhosts);
            }
        }

        public void ReadXPLeaderboard(bool friendsOnly, int count)
        {
            Init();
            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                if (JServices.Get<VRacer.Server.INodeServer>().Connected)
                {
                }
            }
        }

        public void SubmitXP(string user, int allTimePoints, int finishedRaces)
        {
            Init();
            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                if (JServices.Get<VRacer.Server.INodeServer>().Connected)
                {
                }
            }
        }

        /// <summary>
        /// Receives the compressed replay from OpponentManager, stores it as Base64, and fetches
        /// the track's ghost list so DecideOnUploadingGhost can judge it. The blocked and offline
        /// exits return without clearing _ghostData.
        /// </summary>
        void SaveGhost(byte[] _ghostCompressed)
        {
            if (ShouldntPost)
            {
                JLog("No ghost submit from editor");
                return;
            }

            Init();
            if (!JServices.Exists<VRacer.Server.INodeServer>() || !JServices.Get<VRacer.Server.INodeServer>().Connected)
            {
                return;
            }

            _ghostData = Convert.ToBase64String(_ghostCompressed);

            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                JServices.Get<VRacer.Server.INodeServer>().GetGhostList(_track, DecideOnUploadingGhost);
            }
        }

        /// <summary>
        /// If the player already has a ghost on the server, it is replaced by posting with that
        /// entry's id. Otherwise a new ghost is posted with an empty id, but only if fewer than 90
        /// ghosts are listed or IntTime is below the time at index min(Count - 1, 10) of the list
        /// as received. For example, with 120 entries IntTime must beat list[10].time. Mine Attack
        /// and a lost connection discard the ghost.
        /// </summary>
        void DecideOnUploadingGhost(List<GhostEntry> list)
        {
            if (!JServices.Exists<VRacer.Server.INodeServer>() || !JServices.Get<VRacer.Server.INodeServer>().Connected || Globals.GameMode == GameMode.MineAttack)
            {
                DisposedGhost();
                return;
            }

            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                foreach (GhostEntry entry in list)
                {
                    if (entry.userId == JServices.Get<VRacer.Server.INodeServer>().UserId)
                    {
                        Post(entry.id);
                        return;
                    }
                }
                if (list.Count < 90 || IntTime < list[Mathf.Min(list.Count - 1, 10)].time)
                {
                    Post("");
                }
                else
                {
                    DisposedGhost();
                }
            }
        }

        /// <summary>
        /// DisposedGhost is passed to PostGhost as its completion callback, so the Base64 data is
        /// dropped once the upload reports back.
        /// </summary>
        void Post(string uid)
        {
            Debug.Log("posting ghost to gamesparks " + uid + " " + _track + " " + IntTime);
            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                JServices.Get<VRacer.Server.INodeServer>().PostGhost(uid, _track, IntTime, _ghostData, DisposedGhost);
            }
        }

        void DisposedGhost()
        {
            _ghostData = null;
        }
        /// <summary>
        /// Time trials take the ghost count from local settings; other game types use 5. A
        /// selection error is logged and leaves the id list empty, yet the download request is
        /// still sent. Each returned ghost is decoded, given its livery and player name, and
        /// appended to the list stored by GetGhosts.
        /// </summary>
        void SelectOpponentGhosts(List<GhostEntry> list)
        {
            int ghostCount = Globals.IsTimeTrial ? JMonoSingleton<LocalSettingsManager>.Instance.Settings.ghosts.Value : 5;

            if (list.Count == 0 || ghostCount == 0)
            {
                return;
            }

            List<string> selectedOpponentIds = new List<string>();

            try
            {
                selectedOpponentIds = SelectOpponents(list, IntTime, ghostCount, Globals.GameType == GameType.WeeklyChallenge);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }



            if (JServices.Exists<VRacer.Server.INodeServer>())
            {
                JServices.Get<VRacer.Server.INodeServer>().GetGhosts(selectedOpponentIds, (List<GhostData> y) =>
                {
                    foreach (GhostData item in y)
                    {
                        BikeAnimationController bac = BikeAnimationController.Decode(item.replay);
                        bac.Skin.ReadSharedLivery(item.livery);
                        bac.User = item.playerName;
                        _tmpResult.Add(bac);
                    }

                    JLog("Loaded ghosts = " + _tmpResult.Count);
                });
            }
        }

        /// <summary>
        /// Sorts list in place by ascending time, which also reorders the caller's list. With a
        /// negative myTime it returns the ids of the maxGhostCount slowest entries. Otherwise it
        /// locates the player, adding a temporary entry with id "" at myTime if absent and removing
        /// it before returning. It then picks the entry just ahead, in weekly mode the fastest
        /// entry, then random entries behind the player, then random ones further ahead.
        /// </summary>
        public List<string> SelectOpponents(List<GhostEntry> list, int myTime, int maxGhostCount, bool weekly)
        {
            List<string> finalList = new List<string>();//current position , first player, random players from top, random players from middle

            list.Sort(delegate (GhostEntry x, GhostEntry y)
            {
                return x.time.CompareTo(y.time);
            });

            // Caps the count at the list size, so asking for 5 ghosts from 3 entries yields 3.
            maxGhostCount = Mathf.Min(maxGhostCount, list.Count);
            if (myTime < 0)
            {
                for (int i = 0; i < maxGhostCount; i++)
                {
                    finalList.Add(list[list.Count - 1 - i].id);
                }
                return finalList;
            }
            else
            {
                //find user index
                int userIndex = -1;
                // There is no break, so the last matching entry is used.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].userId == JServices.Get<VRacer.Server.INodeServer>().UserId)
                    {
                        userIndex = i;
                    }
                }

                bool userInfoLoaded = false;
                if (userIndex == -1)
                {
                    GhostEntry newEntry = new GhostEntry { id = "", time = myTime };
                    list.Add(newEntry);
                    list.Sort(delegate (GhostEntry x, GhostEntry y)
                    {
                        return x.time.CompareTo(y.time);
                    });
                    userIndex = list.IndexOf(newEntry);
                    userInfoLoaded = true;
                }

                // userIndex 0 means the player is fastest, so no entry lies ahead.
                if (userIndex > 0)
                {
                    string akp = list[userIndex - 1].id;
                    if (!finalList.Contains(akp))
                    {
                        finalList.Add(akp);
                    }
                }

                if (weekly && userIndex > 0 && finalList.Count < maxGhostCount && !finalList.Contains(list[0].id))
                {
                    finalList.Add(list[0].id);
                }

                // Example with 10 sorted entries, the player at index 5, 5 ghosts and weekly set:
                // index 4, then index 0, then three random picks from indices 6 to 9. Indices 1 to
                // 3 are used only if too few entries lie behind.
                List<string> available = new List<string>();
                for (int i = userIndex + 1; i < list.Count; i++)
                {
                    available.Add(list[i].id);
                }
                while (available.Count > 0 && finalList.Count < maxGhostCount)
                {
                    int index = Random.Range(0, available.Count);
                    finalList.Add(available[index]);
                    available.RemoveAt(index);
                }

                available = new List<string>();
                // The range 1 to userIndex - 2 leaves out index 0 and the entry just ahead, both
                // of which may already have been added above.
                for (int i = 1; i < userIndex - 1; i++)
                {
                    available.Add(list[i].id);
                }
                while (available.Count > 0 && finalList.Count < maxGhostCount)
                {
                    int index = Random.Range(0, available.Count);
                    finalList.Add(available[index]);
                    available.RemoveAt(index);
                }

                // Takes the temporary entry out again; the caller's list stays in sorted order.
                if (userInfoLoaded)
                {
                    list.RemoveAt(userIndex);
                }
                return finalList;

            }
        }

        public bool getTopGhostsInEditor;
    }
}
