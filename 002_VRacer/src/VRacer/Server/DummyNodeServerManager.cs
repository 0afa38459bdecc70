/*
 * Provides an INodeServer that needs no socket connection. It registers itself as the INodeServer
 * service on Awake and unregisters on OnDestroy. TryConnect marks the user authenticated at once
 * and raises OnConnected. Leaderboard and ghost queries hand their callbacks fresh empty lists
 * synchronously, while track publishing, custom-track, rating and player-data calls return without
 * doing anything. Private async helpers send username-keyed argument dictionaries to Unity Cloud
 * Code endpoints. The nested serializable classes map deserialized JSON rows onto leaderboard and
 * ghost types, and ConvertLeaderboard uses one of them to build a board from a JSON string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Livery;
using VRacer.Leaderboard;
using VRacer.TrackEditor;
using Unity.Services.CloudCode;
using Newtonsoft.Json;

namespace VRacer.Server
{
    public class DummyNodeServerManager : JMonoBehaviour, IService, INodeServer
    {
        private Dictionary<int, VRacerRequest> _requests = new Dictionary<int, VRacerRequest>();
        private Queue<VRacerRequest> _chainedRequests = new Queue<VRacerRequest>();
        private bool _setup = false;

        /// <summary>
        /// Serialized so the connection state can be inspected in the editor.
        /// </summary>
        [SerializeField] private string _userId;
        [SerializeField] private string _username;
        [SerializeField] private bool _authenticated;

        /// <summary>
        /// True whenever the request dictionary holds any entry.
        /// </summary>
        public bool PendingRequests { get { return _requests.Count > 0; } }

        public event Action OnConnected;
        public event Action OnConnectionFailed;

        public string UserId { get { return _userId; } }
        /// <summary>
        /// Reflects only the flag that TryConnect sets; no network state is checked.
        /// </summary>
        public bool Connected { get { return _authenticated; } } 

        private void Awake()
        {
            // Makes request logging go through this component's JLog.
            VRacerRequest.JLog = JLog;
            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<INodeServer>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<INodeServer>(this);
        }

        /// <summary>
        /// When this returns, _userId is always "dummy" and the user argument is not stored; only
        /// usern is kept. OnConnected fires synchronously, so its handlers run inside the caller's
        /// call.
        /// </summary>
        public void TryConnect(string user, string usern)
        {
            _userId = "connecting";
            _username = usern;
            _userId = "dummy";
            _authenticated = true;
            OnConnected?.Invoke();
        }

        public void CheckGrants(Action<List<CompressedLivery>> callback)
        {

        }

        public void ReadLeaderboard(string trackId, Action<List<LeaderBoardItem>> callback)
        {
            // Uses Invoke without `?.`, so a null callback throws NullReferenceException. The same
            // holds for ReadLeaderboardTop, ReadStatsLeaderboard and PostLeaderboard.
            callback.Invoke(new List<LeaderBoardItem>() );
        }
        public void ReadLeaderboardTop(string trackId, Action<List<LeaderBoardItem>> callback)
        {
            callback.Invoke(new List<LeaderBoardItem>() );
        }
        public void ReadStatsLeaderboard(string type, Action<List<LeaderBoardItem>> callback)
        {
            callback.Invoke(new List<LeaderBoardItem>());
        }
        /// <summary>
        /// One leaderboard row as JSON; Newtonsoft matches the field names to the JSON property
        /// names.
        /// </summary>
        [Serializable]
        protected class LeaderboardResponseData
        {
            public string userId;
            public string userName;
            public int rank;
            public int score;
            public string country;
            public int xpRank;

            public LeaderBoardItem Convert(LeaderboardMode mode)
            {
                // Score mode shows the value as a score, and every other mode shows it as a time.
                // The constructor takes score before rank.
                return new LeaderBoardItem(userId, userName, score, rank, xpRank, country)
                {
                    displayMode = mode == LeaderboardMode.Score ?
                                    LeaderBoardItemBase.DataType.Score :
                                    LeaderBoardItemBase.DataType.Time
                }; ;
            }
        }
        public void PostLeaderboard(string trackId, int score, Action<List<LeaderBoardItem>> callback)
        {
            callback.Invoke(new List<LeaderBoardItem>());
        }
        public void PostGhost(string _id, string trackId, int time, string replay, Action callback)
        {
            // Here and in GetGhostList and GetGhosts, `?.` lets a null callback be passed safely.
            callback?.Invoke();
        }
        public void GetGhostList(string trackId, Action<List<GhostEntry>> callback)
        {
            callback?.Invoke(new List<GhostEntry>());
        }
        [Serializable]
        protected class GhostListResponseData
        {
            /// <summary>
            /// The ghost document id, passed to GhostEntry as its third argument.
            /// </summary>
            public string _id;
            public string userId;            
            public string userName;
            public string trackId;
            public int time;
            public string replayId;

            /// <summary>
            /// Of the row's fields, trackId and replayId are not carried into the entry.
            /// </summary>
            public GhostEntry Convert()
            {
                return new GhostEntry(userId, userName, _id, time);
            }
        }
        public void GetGhosts(List<string> docIdList, Action<List<GhostData>> callback)
        {
            callback?.Invoke(new List<GhostData>() );
        }
        [Serializable]
        protected class GhostResponseData
        {
            public string _id;
            public string trackId;
            public string userId;
            public string userName;
            public string livery;
            public string replayId;
            public string replayData;
            public int time;
            public int xpRank;
            public string country;

            public GhostData Convert()
            {
                // Only the livery, the player name and the decoded replay are copied. The other
                // fields stay unused.
                return new GhostData()
                {
                    livery = livery,
                    playerName = userName,
                    replay = System.Convert.FromBase64String(replayData)
                };
            }
        }
        public void Publish(CustomTrackFormat track, Action<string> callback)
        {
        }
        public void GetCustomTracks(GetCustomTracks.Type type, Action<List<CustomTrackDesc>> callback)
        {
        }
        public void NotifyPlayedCustomTrack(string trackId)
        {
        }
        public void RateCustomTrack(string trackId, int stars, bool newVote)
        {
        }
        public void PostPlayerData(PostPlayerData.SendData data = null)
        {
        }


        /// <summary>
        /// As async void, the caller cannot await this, and an exception from the endpoint call
        /// does not reach the caller. The callback runs on the continuation after the response
        /// arrives.
        /// </summary>
        private async void WhoAmI(Action<string> callback)
        {
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("whoAmI", null);
            callback(response);
        }
        private async void LeaderboardRead(string trackId, Action<string> callback)
        {
            // Every helper below sends the stored _username alongside its own arguments.
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "trackId", trackId }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("leaderboardRead", args);
            callback?.Invoke(response);
        }
        private async void LeaderboardPost(string trackId, int score, Action<string> callback)
        {
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "trackId", trackId },
                { "score", score }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("leaderboardPost", args);
            callback?.Invoke(response);
        }
        private async void PlayerData(string country, int rank, string livery, Action<string> callback)
        {
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "country", country },
                { "rank", rank },
                { "livery", livery }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("playerData", args);
            callback?.Invoke(response);
        }
        private async void GhostList(string trackId, Action<string> callback)
        {
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "trackId", trackId }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostList", args);
            callback?.Invoke(response);
        }
        private async void GhostGet(List<string> ids, Action<string> callback)
        {
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "docIdList", JsonConvert.SerializeObject(ids) }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostGet", args);
            callback?.Invoke(response);
        }
        private async void GhostPost(string id, string trackId, int time, string replay, Action<string> callback)
        {
            var args = new Dictionary<string, object>()
            {
                { "username", _username },
                { "id", string.IsNullOrEmpty(id) ? "0" : id },
                { "trackId", trackId },
                { "time" , time },
                { "replay", replay }
            };
            var response = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostPost", args);
            callback?.Invoke(response);
        }
        public void ConvertLeaderboard(string trackId, string data, Action<List<LeaderBoardItem>> callback)
        {
            // A track id containing "_neon" selects Speed mode, so its items display as times. For
            // example, "city_neon" gives Speed and "city" gives Score.
            var mode = trackId.Contains("_neon") ? LeaderboardMode.Speed : LeaderboardMode.Score;
            var board = new List<LeaderBoardItem>();
            // Bad JSON throws in DeserializeObject. A "null" payload yields a null list that
            // throws in foreach. Both are logged, and the callback still receives the board, which
            // may be empty.
            try
            {
                var list = JsonConvert.DeserializeObject<List<LeaderboardResponseData>>(data);
                foreach (var item in list)
                {
                    board.Add(item.Convert(mode));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("NODE Deserialize failed: " + e.Message + " data=" + data);
            }
            callback?.Invoke(board);
        }

    }
}
