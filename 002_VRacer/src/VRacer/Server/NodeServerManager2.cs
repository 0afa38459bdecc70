/*
 * Connects the racing client to backend services and turns their JSON replies into game objects.
 * NodeServerManager2 is a Unity behaviour that registers itself as the INodeServer service. Each
 * public method calls a private async helper, which sends the stored username and the call's
 * arguments to a named Cloud Code endpoint. The reply string then goes through a JSON converter
 * into a callback. TryConnect sets the username that every later call sends. The VRacerRequest
 * classes further down are a Socket.IO path: each builds a command name and a JSON payload in its
 * constructor, and Send emits them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Livery;
using Newtonsoft.Json;
using Unity.Services.CloudCode;
using UnityEngine;
using VRacer.DataModel;
using VRacer.Leaderboard;
using VRacer.TrackEditor;
using Object = System.Object;

namespace VRacer.Server
{
    /// <summary>
    /// Service front end for server calls. Public methods take typed callbacks; the private async
    /// methods below return raw JSON strings to them. Replies come back after an await, so
    /// callbacks run later than the call that started them.
    /// </summary>
    public class NodeServerManager2 : JMonoBehaviour, IService, INodeServer
    {
        public bool PendingRequests => _requests.Count > 0;
        private bool _setup = false;
        
        // List of currently pending/processing requests, mapped by ID
        private Dictionary<int,VRacerRequest> _requests = new();
        
        // List of chained requests
        Queue<VRacerRequest> _chainedRequests = new();
        
        /// <summary>
        /// Set to "connecting" by TryConnect until whoAmI answers. It keeps that value if the call
        /// fails.
        /// </summary>
        [SerializeField] private string _userId;
        
        /// <summary>
        /// Sent as "username" by every Cloud Code call in this class. It stays null until
        /// TryConnect has run.
        /// </summary>
        [SerializeField] private string _username;

        /// <summary>
        /// Becomes true only when whoAmI succeeds. It is exposed through Connected.
        /// </summary>
        [SerializeField] private bool _authenticated;
        /// <summary>
        /// Raised after a successful whoAmI, once _userId and _authenticated are set.
        /// </summary>
        public event Action OnConnected = null;
        /// <summary>
        /// Raised when the whoAmI call throws. The behaviour then stays unauthenticated.
        /// </summary>
        public event Action OnConnectionFailed = null;
        
        public string UserId => _userId;
        public bool Connected => _authenticated;
        
        /// <summary>
        /// Sets the shared static logger before any request exists, so every VRacerRequest logs
        /// through this behaviour's JLog. Then registers this object as the INodeServer service.
        /// </summary>
        private void Awake() 
        {
            VRacerRequest.JLog = JLog;
            RegisterService();
        }
        
        /// <summary>
        /// Makes this instance the one returned by JServices.Get&lt;INodeServer&gt;().
        /// </summary>
        public void RegisterService()
        {
             JServices.Register<INodeServer>(this);
        }

        /// <summary>
        /// Removes the registration when the behaviour is destroyed, so JServices no longer hands
        /// it out.
        /// </summary>
        private void OnDestroy()
        {
             JServices.Unregister<INodeServer>(this);
        }

        /// <summary>
        /// Only the second argument is stored; it becomes the username sent to every endpoint.
        /// _userId reads "connecting" until the reply arrives. On success the reply text becomes
        /// the user id, the manager is marked authenticated and OnConnected fires. On failure
        /// WhoAmI raises OnConnectionFailed and this lambda never runs.
        /// </summary>
        public void TryConnect(string user, string usern)
        {
            _userId = "connecting";
            _username = usern;
            
            WhoAmI(((x) =>
            {
                _userId = x;
                _authenticated = true;
                OnConnected?.Invoke();
            }));
        }

        /// <summary>
        /// Reads the grants endpoint and deserializes its reply into compressed liveries. Any
        /// deserialization exception gives the callback an empty list instead. A literal JSON null
        /// reply deserializes without error and passes null.
        /// </summary>
        public void CheckGrants(Action<List<CompressedLivery>> callback)
        {
            CheckGrantsRead(((x) =>
            {
                try
                {
                    var liveries = JsonConvert.DeserializeObject<List<CompressedLivery>>(x);
                    callback?.Invoke(liveries);
                }
                catch 
                {
                    Debug.LogError("Couldn't decompress livery");
                    callback?.Invoke(new List<CompressedLivery>());
                }
            }));
        }

        /// <summary>
        /// Fetches the leaderboard for one track. ConvertLeaderboard chooses score or time display
        /// from the track id.
        /// </summary>
        public void ReadLeaderboard(string trackId, Action<List<LeaderBoardItem>> callback)
        {
            LeaderboardRead(trackId, ((x) =>
            {
                ConvertLeaderboard(trackId, x, callback);
            }));
        }

        /// <summary>
        /// Same conversion as ReadLeaderboard, fed from the leaderboardReadTop endpoint.
        /// </summary>
        public void ReadLeaderboardTop(string trackId, Action<List<LeaderBoardItem>> callback)
        {
            LeaderboardReadTop(trackId, ((x) =>
            {
                ConvertLeaderboard(trackId, x, callback);
            }));
        }
        
        /// <summary>
        /// Stats boards always display as plain integers, and their raw reply is cached per type by
        /// StatsLeaderboardRead.
        /// </summary>
        public void ReadStatsLeaderboard(string type, Action<List<LeaderBoardItem>> callback)
        {
            StatsLeaderboardRead((type), ((x) =>
            {
                ConvertStatsLeaderboard(x, callback);
            }));
        }
        
        /// <summary>
        /// Submits a score. The endpoint's reply is treated as the updated leaderboard and
        /// converted like a read.
        /// </summary>
        public void PostLeaderboard(string trackId, int score, Action<List<LeaderBoardItem>> callback)
        {
            LeaderboardPost(trackId, score, ((x) =>
            {
                ConvertLeaderboard(trackId, x, callback);
            }));
        }
        
        /// <summary>
        /// The reply content is ignored; the callback only signals that the endpoint answered.
        /// </summary>
        public void PostGhost(string _id, string trackId, int time, string replay, Action callback)
        {
            GhostPost(_id,trackId, time, replay, ((x) =>
            {
                callback?.Invoke();
            }));
        }

        /// <summary>
        /// Returns ghost list entries for a track. A deserialization or conversion error is logged
        /// with the raw data, and the callback gets the entries converted before the error, or an
        /// empty list if the reply did not parse.
        /// </summary>
        public void GetGhostList(string trackId, Action<List<GhostEntry>> callback)
        {
            GhostList(trackId, ((x) =>
            {
                var entries = new List<GhostEntry>();
                try
                {
                    var res = JsonConvert.DeserializeObject<List<GhostListResponseData>>(x);
                    foreach(var r in res)
                        entries.Add(r.Convert());
                }
                catch (Exception e)
                {
                    Debug.LogError("NODE Deserialize failed: " + e.Message + " data=" + x);
                }
                // Runs whether or not parsing succeeded, so callers always get a list.
                callback(entries);
            }));
        }

        /// <summary>
        /// Downloads full ghost records by document id. Each record's base64 replay is decoded in
        /// Convert. A malformed entry stops the loop, and only the ghosts already converted are
        /// returned.
        /// </summary>
        public void GetGhosts(List<string> docIdList, Action<List<GhostData>> callback)
        {
            GhostGet(docIdList, ((data) =>
            {
                var ghosts = new List<GhostData>();
                try{
                    var res = JsonConvert.DeserializeObject<List<GhostResponseData>>(data);
                    foreach(var r in res)
                        ghosts.Add(r.Convert());
                }catch(Exception e){
                    Debug.LogWarning("NODE Deserialization error: "+data);
                }
                callback(ghosts);
            }));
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

        /// <summary>
        /// Collects the profile, current rank and compressed livery at call time and posts them.
        /// The reply is only logged.
        /// </summary>
        public void PostPlayerData(PostPlayerData.SendData data = null)
        {
            PlayerData(Globals.Profile, Ranking.GetPlayerRank(),
                JServices.Get<ILiveryService>().GetPlayerCurrentLiveryCompressed(), ((x) =>
                {
                    JLog(x);
                }));
        }

        /// <summary>
        /// The trackId argument is sent as the fixed string "id", not a real track id.
        /// </summary>
        private async void CheckGrantsRead(Action<string> callback)
        {
            var arguments = new Dictionary<string, object> { { "username", _username }, { "trackId", "id" } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("grants", arguments);
            callback.Invoke(result);
        }
        
        /// <summary>
        /// The only helper that catches exceptions. On failure it logs, raises OnConnectionFailed
        /// and returns without invoking the callback.
        /// </summary>
        private async void WhoAmI(Action<string> callback)
        {
            string result;
            try
            {
                result = await CloudCodeService.Instance.CallEndpointAsync<string>("whoAmI", null);
            }
            catch (Exception e)
            {
                Debug.LogError("NODE whoAmI failed: " + e.Message);
                OnConnectionFailed?.Invoke();
                return;
            }
            callback.Invoke(result);
        }
        
        /// <summary>
        /// Sends username and trackId to leaderboardRead and passes the raw JSON reply on.
        /// </summary>
        private async void LeaderboardRead(string trackId,Action<string> callback)
        {
            var arguments = new Dictionary<string, object> { { "username", _username }, { "trackId", trackId } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("leaderboardRead", arguments);
            callback?.Invoke(result);
        }
        
        private async void LeaderboardReadTop(string trackId,Action<string> callback)
        {
            var arguments = new Dictionary<string, object> { { "username", _username }, { "trackId", trackId } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("leaderboardReadTop", arguments);
            callback?.Invoke(result);
        }
        
        /// <summary>
        /// The score is sent as an int alongside username and trackId.
        /// </summary>
        private async void LeaderboardPost(string trackId, int score, Action<string> callback)
        {
            var arguments = new Dictionary<string, object>
                { { "username", _username }, { "trackId", trackId }, { "score", score } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("leaderboardPost", arguments);
            callback?.Invoke(result);
        }
        
        /// <summary>
        /// Reads every field from the given profile at call time. A null profile or null nested
        /// history or achievement objects would throw before the request is sent.
        /// </summary>
        private async void PlayerData(UserProfile profile, int rank, string livery,Action<string> callback)
        {
            JLog("posting player data");
            var arguments = new Dictionary<string, object>
            {
                { "username", _username },
                { "country", profile.countryCode },
                {"rank", rank},
                {"livery", livery},
                {"xp", profile.raceHistory.xp},
                {"mines", profile.allTimeAchievements.mines},
                {"missiles", profile.allTimeAchievements.missiles},
                {"hits", profile.allTimeAchievements.hits},
                {"kills", profile.allTimeAchievements.kills},
                {"mileage", profile.allTimeAchievements.mileage/1000},
                
            };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("playerData", arguments);
            callback?.Invoke(result);
        }
        
        /// <summary>
        /// Sends username and trackId to ghostList and returns the raw JSON list.
        /// </summary>
        private async void GhostList(string trackId, Action<string> callback)
        {
            var arguments = new Dictionary<string, object> 
                { { "username", _username }, { "trackId", trackId } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostList", arguments);
            callback?.Invoke(result);
        }
        
        /// <summary>
        /// The id list is sent as one JSON-encoded string, not as an array. For example ["a","b"]
        /// is sent as the text "[\"a\",\"b\"]".
        /// </summary>
        private async void GhostGet(List<string> ids, Action<string> callback)
        {
            var arguments = new Dictionary<string, object> 
            { 
                { "username", _username }, 
                { "docIdList", JsonConvert.SerializeObject(ids) } 
            };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostGet", arguments);
            callback?.Invoke(result);
        }

        /// <summary>
        /// Sends the replay with its time and track. A missing id is replaced by "0", so a null or
        /// empty id always reaches the endpoint as the text "0".
        /// </summary>
        private async void GhostPost(string id, string trackId, int time, string replay, Action<string> callback)
        {
            var arguments = new Dictionary<string, object>
            {
                { "username", _username },
                { "id", string.IsNullOrEmpty(id) ? "0" : id },
                { "trackId", trackId },
                { "time", time },
                { "replay", replay },
            };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("ghostPost", arguments);
            callback?.Invoke(result);
        }

        /// <summary>
        /// Answers from _statsCache when this type was fetched before. A cache hit calls back at
        /// once, inside the call; a miss calls back after the await. Entries are never removed, so
        /// a type is fetched once per manager instance.
        /// </summary>
        private async void StatsLeaderboardRead(string type,Action<string> callback)
        {
            if (_statsCache.TryGetValue(type, out var cachedData))
            {
                callback?.Invoke(cachedData);
                return;
            }
            var arguments = new Dictionary<string, object> 
                { { "username", _username }, { "type", type } };
            var result = await CloudCodeService.Instance.CallEndpointAsync<string>("statsLeaderboardRead", arguments);
            // Whatever the endpoint returned, including null, is stored and served for later reads
            // of this type.
            _statsCache[type] = result;
            callback?.Invoke(result);
        }

        /// <summary>
        /// JSON shape of one leaderboard row. The int fields use NullToZeroIntConverter, so a JSON
        /// null rank, score or xpRank becomes 0 instead of failing the whole reply.
        /// </summary>
        [Serializable]
        protected class LeaderboardResponseData 
        {
            public string userId;
            public string userName;
            [JsonConverter(typeof(NullToZeroIntConverter))]
            public int rank;
            [JsonConverter(typeof(NullToZeroIntConverter))]
            public int score;
            public string country;
            [JsonConverter(typeof(NullToZeroIntConverter))]
            public int xpRank;
            
            /// <summary>
            /// Score mode shows the value as a plain integer; any other mode shows it as a time.
            /// </summary>
            public LeaderBoardItem Convert(LeaderboardMode mode)
            {
                return new LeaderBoardItem(userId, userName, score, rank, xpRank, country)
                {
                    displayMode = mode == LeaderboardMode.Score ? LeaderBoardItem.DataType.Int : LeaderBoardItem.DataType.Time
                };
            }
        }

        /// <summary>
        /// One ghost list row. Convert keeps user id, name, document id and time; trackId and
        /// replayId are read but not carried over.
        /// </summary>
        [Serializable]
        protected class GhostListResponseData 
        {
            public string _id;
            public string userId;
            public string userName;
            public string trackId;
            public int time;
            public string replayId;
            
            public GhostEntry Convert()
            {
                return new GhostEntry(userId, userName, _id, time);
            }
        }

        /// <summary>
        /// Full ghost record as returned by ghostGet.
        /// </summary>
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

            /// <summary>
            /// Only livery, player name and the decoded replay bytes reach GhostData. A null or
            /// non-base64 replayData throws here, and the caller catches it.
            /// </summary>
            public GhostData Convert()
            {
                return new GhostData
                {
                    livery = livery,
                    playerName = userName,
                    replay = System.Convert.FromBase64String(replayData)
                };
            }
        }

        /// <summary>
        /// Tracks whose id contains "_neon" use score mode and integer display; all others use time
        /// mode. For example "city_neon_2" becomes Score and "city_2" becomes Time. A null data
        /// string or a JSON null makes deserialization or the loop throw. That is logged and the
        /// callback gets whatever was added, often an empty list. A null trackId throws before the
        /// try.
        /// </summary>
        public void ConvertLeaderboard(string trackId, string data, Action<List<LeaderBoardItem>> callback)
        {
            LeaderboardMode mode = trackId.Contains("_neon") ? LeaderboardMode.Score : LeaderboardMode.Time;
            
            var list = new List<LeaderBoardItem>();
            try
            {
                var lbData = JsonConvert.DeserializeObject<List<LeaderboardResponseData>>(data);
                
                foreach (var item in lbData)
                {
                    list.Add(item.Convert(mode));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("NODE Deserialize failed: " + e.Message + " data=" + data);
            }
            
            callback?.Invoke(list);
        }
        
        /// <summary>
        /// Same parsing as ConvertLeaderboard, but always in score mode whatever the type.
        /// </summary>
        private void ConvertStatsLeaderboard(string data, Action<List<LeaderBoardItem>> callback)
        {
            var list = new List<LeaderBoardItem>();
            try
            {
                var lbData = JsonConvert.DeserializeObject<List<LeaderboardResponseData>>(data);
                
                foreach (var item in lbData)
                {
                    list.Add(item.Convert(LeaderboardMode.Score));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("NODE Deserialize failed: " + e.Message + " data=" + data);
            }
            
            callback?.Invoke(list);
        }
        
        private Dictionary<string, string> _statsCache = new Dictionary<string, string>();
    }

    /// <summary>
    /// Lets an int field accept a JSON null as 0. Other tokens go through Convert.ToInt32, so a
    /// long 42 or a string "42" both give 42.
    /// </summary>
    public class NullToZeroIntConverter : JsonConverter<int>
    {
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // If the JSON token is null, return 0. Otherwise, return the integer.
            return reader.TokenType == JsonToken.Null ? 0 : Convert.ToInt32(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            // Writes the int unchanged; nulls only matter when reading.
            writer.WriteValue(value);
        }
    }
    
    /// <summary>
    /// Socket.IO "authenticate" command that sends request id, user id, user name and a key field.
    /// </summary>
    public class Authenticate : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string userId;
            public string userName;
            public string k = "YOUR_API_KEY"; // Basically an API key
            public SendData(int r, string t, string u) { reqId = r; userId = t; userName = u; }
        }
        
        /// <summary>
        /// _reqId is already set by the base constructor when this body runs, so the payload
        /// carries the right id.
        /// </summary>
        public Authenticate(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string userId, string userName) : base(sioCom)
        {
            _data = JsonConvert.SerializeObject(new SendData(_reqId, userId, userName));
            _cmd = "authenticate";
        }
        
        /// <summary>
        /// Adds nothing beyond the base logging, OnResponse and chaining.
        /// </summary>
        public override void Callback(string data)
        {
            base.Callback(data);
        }
    }

    /// <summary>
    /// Shared base for socket leaderboard commands. The mode is fixed from the track id in the
    /// constructor, and Callback turns the reply into LeaderBoardItems.
    /// </summary>
    public class LeaderboardRequest : VRacerRequest
    {
        protected Action<List<LeaderBoardItem>> _callback;
        /// <summary>
        /// Unlike LeaderboardResponseData, these int fields have no null converter. A JSON null in
        /// rank, score or xpRank makes the whole deserialization throw, and the callback then gets
        /// an empty list.
        /// </summary>
        [Serializable]
        protected class ResponseData 
        {
            public string userId;
            public string userName;
            public int rank;
            public int score;
            public string country;
            public int xpRank;
            
            public LeaderBoardItem Convert(LeaderboardMode mode)
            {
                return new LeaderBoardItem(userId, userName, score, rank, xpRank, country)
                {
                    displayMode = mode == LeaderboardMode.Score ? LeaderBoardItem.DataType.Int : LeaderBoardItem.DataType.Time
                };
            }
        }

        protected LeaderboardMode _mode;
        /// <summary>
        /// Uses the same "_neon" rule as ConvertLeaderboard: a match means Score mode, anything
        /// else means Time mode.
        /// </summary>
        public LeaderboardRequest(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId, Action<List<LeaderBoardItem>> callback) : base(sioCom)
        {
            _mode = trackId.Contains("_neon") ? LeaderboardMode.Score : LeaderboardMode.Time;
            _callback = callback;
        }
        
        /// <summary>
        /// Runs the base first, so any chained request is sent before this reply is parsed and
        /// delivered.
        /// </summary>
        public override void Callback(string data)
        {
            base.Callback(data);
            
            var list = new List<LeaderBoardItem>();
            try
            {
                var lbData = JsonConvert.DeserializeObject<List<ResponseData>>(data);
                
                foreach (var item in lbData)
                {
                    list.Add(item.Convert(_mode));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("SOCKET Deserialize failed: " + e.Message + " data=" + data);
            }
            
            _callback?.Invoke(list);
        }
    }
    
    /// <summary>
    /// Payload carries the request id and track id. Parsing and the callback come from
    /// LeaderboardRequest.
    /// </summary>
    public class ReadLeaderboard : LeaderboardRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public SendData(int r, string t) { reqId = r; trackId = t; }
        }
        
        public ReadLeaderboard(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId, Action<List<LeaderBoardItem>> callback) : base(sioCom, trackId, callback)
        {
            _cmd = "readLeaderboard";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, trackId));
        }
    }

    /// <summary>
    /// Posts a score. The reply is parsed as the resulting leaderboard.
    /// </summary>
    public class PostLeaderboard : LeaderboardRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public int score;
            public SendData(int r, string t, int s) { reqId = r; trackId = t; score = s; }
        }
        public PostLeaderboard(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId, int score, Action<List<LeaderBoardItem>> callback) : base(sioCom, trackId, callback)
        {
            _cmd = "postLeaderboard";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, trackId, score));
        }
    }

    /// <summary>
    /// Payload carries request id, ghost id, track, time and replay.
    /// </summary>
    public class PostGhost : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string id;
            public string trackId;
            public int time;
            public string replay;
            public SendData(int r, string i, string t, int ti,string re) { reqId = r; id = i; trackId = t; time = ti; replay = re;}
        }
        private Action _callback;
        public PostGhost(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string _id,string trackId, int time, string replay, Action callback) : base(sioCom)
        {
            _callback = callback;
            _cmd = "postGhost";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, _id, trackId, time, replay));
        }
        /// <summary>
        /// The caller's callback runs before the base Callback, so a chained request is sent only
        /// after it returns.
        /// </summary>
        public override void Callback(string data)
        {
            _callback?.Invoke();
            Debug.Log("PostLeaderboard " + data);
            base.Callback(data);
        }
    }

    /// <summary>
    /// Socket version of the ghost list fetch. Its reply rows match GhostListResponseData.
    /// </summary>
    public class GetGhostList : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public SendData(int r, string t) { reqId = r; trackId = t; }
        }
        protected class ResponseData
        {
            public string _id;
            public string userId;
            public string userName;
            public string trackId;
            public int time;
            public string replayId;
            
            public GhostEntry Convert()
            {
                return new GhostEntry(userId, userName, _id, time);
            }
        }
        private Action<List<GhostEntry>> _callback;
        public GetGhostList(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId, Action<List<GhostEntry>> callback) : base(sioCom)
        {
            _callback = callback;
            _cmd = "getGhostList";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, trackId));
        }
        
        /// <summary>
        /// Parse errors are logged and leave the entries converted so far. The callback is called
        /// directly without a null check, then the base runs and sends any chained request.
        /// </summary>
        public override void Callback(string data)
        {
            var entries = new List<GhostEntry>();
            try
            {
                var res = JsonConvert.DeserializeObject<List<ResponseData>>(data);
                foreach(var r in res)
                    entries.Add(r.Convert());
            }
            catch (Exception e)
            {
                Debug.LogError("SOCKET Deserialize failed: " + e.Message + " data=" + data);
            }
            _callback(entries);
            base.Callback(data);
        }
    }

    /// <summary>
    /// Here the id list goes into the payload as a real JSON array, not a string.
    /// </summary>
    public class GetGhosts : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public List<string> docIdList;
            public SendData(int r, List<string> list) { reqId = r; docIdList = list; }
        }
        [Serializable]
        private class ResponseData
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

            /// <summary>
            /// As in GhostResponseData, bad or null base64 in replayData throws, and Callback
            /// catches it.
            /// </summary>
            public GhostData Convert()
            {
                return new GhostData
                {
                    livery = livery,
                    playerName = userName,
                    replay = System.Convert.FromBase64String(replayData)
                };
            }
        }
        private Action<List<GhostData>> _callback;
        public GetGhosts(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, List<string> docIdList, Action<List<GhostData>> callback) : base(sioCom)
        {
            _callback = callback;
            _cmd = "getGhosts";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, docIdList));
        }
        
        /// <summary>
        /// The caller's callback gets the ghosts decoded before any error, then the base sends any
        /// chained request.
        /// </summary>
        public override void Callback(string data)
        {
            var ghosts = new List<GhostData>();
            try{
                var res = JsonConvert.DeserializeObject<List<ResponseData>>(data);
                foreach(var r in res)
                    ghosts.Add(r.Convert());
            }catch(Exception e){
                Debug.LogWarning("SOCKET Deserialization error: "+data);
            }
            _callback(ghosts);
            base.Callback(data);
        }
    }
    
    /// <summary>
    /// Payload is only the request id. With no Callback override, the reply reaches only base
    /// logging and OnResponse.
    /// </summary>
    public class GetMyCustomTracks : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public SendData(int r) { reqId = r; }
        }
        public GetMyCustomTracks(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom) : base(sioCom)
        {
            _cmd = "getMyCustomTracks";
            _data = JsonConvert.SerializeObject(new SendData(_reqId));
        }
    }

    /// <summary>
    /// Requests a list of custom tracks in one of the four categories below.
    /// </summary>
    public class GetCustomTracks : VRacerRequest 
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string type;
            /// <summary>
            /// The enum name itself is sent as text, so Type.recent becomes "recent".
            /// </summary>
            public SendData(int r, Type t) { reqId = r; type = t.ToString(); }
        }
        
        public enum Type 
        {
            mine,
            recent,
            played,
            rating
        }
        
        private Action<List<CustomTrackDesc>> _callback;
        public GetCustomTracks(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, Type type, Action<List<CustomTrackDesc>> callback) : base(sioCom)
        {
            _callback = callback;
            _cmd = "getCustomTracks";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, type));
        }
        
        /// <summary>
        /// On an exception ls stays an empty list. A JSON null reply sets ls to null, and that null
        /// is passed on.
        /// </summary>
        public override void Callback(string data)
        {
            base.Callback(data);
            var ls = new List<CustomTrackDesc>();
            try
            {
                ls = JsonConvert.DeserializeObject<List<CustomTrackDesc>>(data);
            }
            catch (Exception e)
            {
                Debug.LogError("SOCKET Deserialize failed: " + e.Message + " data=" + data);
            }
            _callback(ls);
        }
    }

    /// <summary>
    /// Uploads a track's serialized data with its name.
    /// </summary>
    public class PostCustomTrack : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public string trackName;
            public string data;
            public SendData(int r, string t, string name, string d) { reqId = r; trackId = t; trackName = name; data = d; }
        }
        private Action<string> _callback;
        public PostCustomTrack(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, CustomTrackFormat track, Action<string> callback) : base(sioCom)
        {
            _callback = callback;
            _cmd = "postCustomTrack";
            // Unpublished tracks send an empty trackId; published ones send their existing id.
            _data = JsonConvert.SerializeObject(new SendData(_reqId, track.published ? track.id : "", track.name, track.Serialize()));
        }
        
        public override void Callback(string data)
        {
            base.Callback(data);
            Debug.Log("PostCustomTrack: " + data);
            _callback(data);
        }
    }

    /// <summary>
    /// Sends a star rating. newVote is passed through unchanged with the rating.
    /// </summary>
    public class RateCustomTrack : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public int stars;
            public bool newVote;
            public SendData(int r, string t, int s, bool n) { reqId = r; trackId = t; stars = s; newVote = n; }
        }
        public RateCustomTrack(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId, int stars, bool newVote) : base(sioCom)
        {
            _cmd = "rateCustomTrack";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, trackId, stars, newVote));
        }
    }
    
    public class PlayedCustomTrack : VRacerRequest
    {
        [Serializable]
        private class SendData 
        {
            public int reqId;
            public string trackId;
            public SendData(int r, string t) { reqId = r; trackId = t; }
        }
        public PlayedCustomTrack(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, string trackId) : base(sioCom)
        {
            _cmd = "playedCustomTrack";
            _data = JsonConvert.SerializeObject(new SendData(_reqId, trackId));
        }
    }
    
    /// <summary>
    /// Socket command that sends the player's name, livery, country and rank.
    /// </summary>
    public class PostPlayerData : VRacerRequest
    {
        [Serializable]
        public class SendData 
        {
            public int reqId;
            public string userName;
            public string livery;
            public string country;
            public int rank;
            /// <summary>
            /// Reads all values from global state when it is built, so they reflect the profile at
            /// that moment.
            /// </summary>
            public SendData(int r) 
            {
                reqId = r;
                livery = JServices.Get<ILiveryService>().GetPlayerCurrentLiveryCompressed();
                country = Globals.Profile.countryCode;
                rank = Ranking.GetPlayerRank();
                userName = Globals.Profile.name;
            }
        }
        /// <summary>
        /// With no data given, a payload is built from current globals. Given data gets its reqId
        /// overwritten, so the payload always carries this request's id.
        /// </summary>
        public PostPlayerData(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom, SendData data) : base(sioCom)
        {
            _cmd = "postPlayerData";
            if (data == null)
                data = new SendData(_reqId);
            else
                data.reqId = _reqId;

            _data = JsonConvert.SerializeObject(data);
        }
    }

    /// <summary>
    /// Base for Socket.IO commands. A subclass constructor sets _cmd and _data, and Send emits
    /// them. A response handed to Callback is logged, forwarded to OnResponse and, if chained,
    /// starts the next request.
    /// </summary>
    public class VRacerRequest
    {
        /// <summary>
        /// Static and shared by every request; NodeServerManager2.Awake assigns it. While null,
        /// nothing is logged.
        /// </summary>
        public static Action<string> JLog = null;
        protected int _reqId;
        public int ReqId => _reqId;
        public Action<string> OnResponse = null;
        protected string _data;
        /// <summary>
        /// Holds one successor only; a later Chain call replaces it.
        /// </summary>
        private VRacerRequest _next = null;
        public VRacerRequest Next => _next;
        private Firesplash.UnityAssets.SocketIO.SocketIOCommunicator _sioCom;
        protected string _cmd;
        public VRacerRequest(Firesplash.UnityAssets.SocketIO.SocketIOCommunicator sioCom)
        {
            _sioCom = sioCom;
            // Unity's int Random.Range excludes its upper bound, so ids fall between 1001 and
            // 1998. Two live requests can get the same id.
            _reqId = 1000 + UnityEngine.Random.Range(1, 999);
        }
        
        /// <summary>
        /// Emits whatever _cmd and _data the subclass constructor stored. The reply is not awaited
        /// here; it arrives through Callback.
        /// </summary>
        public void Send()
        {
            JLog?.Invoke("Send " + _cmd);
            _sioCom.Instance.Emit(_cmd, _data);
        }
        
        /// <summary>
        /// Sets the request whose Send runs when this one's Callback completes, so requests can run
        /// one after another.
        /// </summary>
        public void Chain(VRacerRequest nextRequest)
        {
            _next = nextRequest;
        }

        /// <summary>
        /// Order matters: log, notify OnResponse, then start the chained request. Overrides choose
        /// whether their own handling runs before or after this.
        /// </summary>
        public virtual void Callback(string data)
        {
            JLog?.Invoke(_cmd + " Response=" + data);
            OnResponse?.Invoke(data);
            
            if (_next != null)
            {
                _next?.Send();
            }
        }

        /// <summary>
        /// Gives command name, concrete type and id, as in "getGhosts VRacer.Server.GetGhosts
        /// id=1234".
        /// </summary>
        public override string ToString()
        {
            return _cmd + " " + GetType()?.ToString() + " id=" + ReqId;
        }
    }
}
