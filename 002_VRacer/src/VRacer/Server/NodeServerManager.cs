/*
 * Talks to a Socket.IO node server through an INodeServer interface. TryConnect stores the
 * credentials, takes the socket address from settings, registers socket handlers once and
 * connects. On "connect" an Authenticate request goes out, and its response sets _authenticated
 * and raises OnConnected. Each public call wraps its arguments in a request object, which
 * SendRequest files in _requests under its ReqId before sending. Each "response" event is parsed
 * by HandleResponse, which takes the matching request out of _requests, files its chained Next
 * request if it has one, and invokes the callback. A connection error, or disabling the component,
 * closes the socket and clears authentication.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firesplash.UnityAssets.SocketIO;
using Livery;
using Newtonsoft.Json;
using VRacer.TrackEditor;
using VRacer.Leaderboard;

namespace VRacer.Server
{
    public class NodeServerManager : JMonoBehaviour, IService, INodeServer
    {
        /// <summary>
        /// All socket operations go through this component's Instance.
        /// </summary>
        public SocketIOCommunicator sioCom;

        [Header("DebugInfo")]
        [SerializeField] private string _userId;
        /// <summary>
        /// These debug fields are shown in the inspector; Update refreshes _connected and _reqCount
        /// every frame.
        /// </summary>
        [SerializeField] private string _userName;        
        [SerializeField] private bool _connected;
        [SerializeField] private bool _authenticated;
        [SerializeField] private int _reqCount;

        private Dictionary<int, VRacerRequest> _requests = new Dictionary<int, VRacerRequest>();
        private Queue<VRacerRequest> _chainedRequests = new Queue<VRacerRequest>();
        private bool _setup = false;

        public bool PendingRequests { get { return _requests.Count > 0; } }

        public event Action OnConnected;
        public event Action OnConnectionFailed;

        public string UserId { get { return _userId; } }
        /// <summary>
        /// Requires both a successful authentication and a socket that is still open.
        /// </summary>
        public bool Connected { get { return _authenticated && sioCom.Instance.IsConnected(); } }

        private void Awake()
        {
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

        private void Update()
        {
            _connected = Connected;
            _reqCount = _requests.Count;
        }

        protected void OnDisable()
        {
            // Disabling the component drops the connection and the authentication state.
            Disconnect();
        }

        private void Setup()
        {
            // Handlers are registered only once, even across repeated TryConnect calls. A second
            // registration would dispatch each response twice, and the second dispatch would log
            // "reqId not found" because the request had already been removed.
            if (_setup) return;
            _setup = true;

            sioCom.Instance.On("connect", (data) =>
            {
                JLog("Connected to node server: " + _userId);
                // Uses the user id and name stored by the most recent TryConnect.
                Authenticate request = new Authenticate(sioCom, _userId, _userName);

                request.OnResponse += (x) =>
                {
                    _authenticated = true;
                    OnConnected?.Invoke();
                };
                SendRequest(request);
            });

            sioCom.Instance.On("response", (data) =>
            {
                // The escaped inner response text is unescaped after slicing.
                string fixJson = data;
                HandleResponse(fixJson);
            });

            sioCom.Instance.On("connect_error", (data) =>
            {
                JLogError("Server connection failed: " + data);
                // Disconnect clears _authenticated before the failure handlers run, so Connected
                // already reads false inside them.
                Disconnect();
                OnConnectionFailed?.Invoke();
            });
        }

        private void SendRequest(VRacerRequest req)
        {
            // A request made while disconnected is dropped, and its callback is never called.
            if (!sioCom.Instance.IsConnected())
            {
                JLogError("Not connected to server, discarding SendRequest");
                return;
            }
            // Keyed by ReqId, so a newer request with the same id replaces the older entry.
            _requests[req.ReqId] = req;
            req.Send();
        }

        /// <summary>
        /// data:
        /// {"reqId":1,"response":"{\"token\":\"<token>\"}"}
        /// {"reqId":3,"response":"true"}
        /// {"reqId":4,"response":"false"}
        /// false
        /// </summary>
        /// <param name="data"></param>
        private void HandleResponse(string data)
        {
            int reqId = 0;
            string response = null;

            // For `{"reqId":3,"response":"true"}`: pos follows the first colon and end is the
            // first comma, so reqId is 3. The next colon after that comma begins the response,
            // which runs up to the last `}` and gives `true`. Input that is not an object, such as
            // `false`, leaves reqId 0 and response null.
            if (data.StartsWith("{"))
            {
                int pos = data.IndexOf(":") + 1;
                int end = data.IndexOf(",", pos);
                // If the text between the first colon and the first comma is not an integer,
                // int.Parse throws FormatException.
                reqId = int.Parse(data.Substring(pos, end - pos));

                pos = data.IndexOf(":", end) + 1;
                end = data.LastIndexOf("}");
                response = data.Substring(pos, end - pos);
                // A quoted response is a JSON string literal, so deserializing it removes the
                // quotes and escapes. `"{\"token\":…}"` becomes the inner JSON text.
                if (response.StartsWith("\""))
                {
                    // Unescapes a string response and strips its surrounding quotes.
                    response = JsonConvert.DeserializeObject<string>(response);
                }
            }
            // An unknown id, including the 0 produced by non-object data, is logged and the
            // response is dropped.
            if (_requests.ContainsKey(reqId))
            {
                VRacerRequest req = _requests[reqId];
                _requests.Remove(reqId);
                if (req.Next != null)
                {
                    // The chained request is filed before the callback runs, so a response
                    // addressed to Next can still be matched.
                    _requests[req.Next.ReqId] = req.Next;
                }
                req.Callback(response);
            }
            else
            {
                Debug.LogError("Socket response with reqId not found: " + reqId);
            }
        }

        public void TryConnect(string user, string username)
        {
            _userId = user;
            _userName = username;
            // The address must be set before Connect.
            sioCom.socketIOAddress = Globals.Settings.SocketUrl;
            Setup();
            JLog("TryConnect to node server");
            sioCom.Instance.Connect();
        }

        public void CheckGrants(Action<List<CompressedLivery>> callback)
        {

        }

        public void Disconnect()
        {
            _authenticated = false;
            sioCom.Instance.Close();
        }

        public void ReadLeaderboard(string trackId, Action<List<LeaderBoardItem>> callback)
        {            
            SendRequest(new ReadLeaderboard(sioCom, trackId, callback));
        }

        public void ReadLeaderboardTop(string trackId, Action<List<LeaderBoardItem>> callback)
        {
            // not in node server...
        }
        public void ReadStatsLeaderboard(string type, Action<List<LeaderBoardItem>> callback)
        {
            // Answers at once with an empty list; no request is sent.
            callback.Invoke(new List<LeaderBoardItem>() );
        }

        public void PostLeaderboard(string trackId, int score, Action<List<LeaderBoardItem>> callback)
        {
            SendRequest(new PostLeaderboard(sioCom, trackId, score, callback));
        }
        public void PostGhost(string _id, string trackId, int time, string replay, Action callback)
        {
            SendRequest(new PostGhost(sioCom, _id, trackId, time, replay, callback));
        }
        public void GetGhostList(string trackId, Action<List<GhostEntry>> callback)
        {
            SendRequest(new GetGhostList(sioCom, trackId, callback));
        }
        public void GetGhosts(List<string> docIdList, Action<List<GhostData>> callback)
        {
            SendRequest(new GetGhosts(sioCom, docIdList, callback));
        }
        public void Publish(CustomTrackFormat track, Action<string> callback)
        {
            SendRequest(new PostCustomTrack(sioCom, track, callback));
        }
        public void GetCustomTracks(GetCustomTracks.Type type, Action<List<CustomTrackDesc>> callback)
        {
            SendRequest(new GetCustomTracks(sioCom, type, callback));
        }
        public void NotifyPlayedCustomTrack(string trackId)
        {
            // Sent without a callback, so its response is only removed from _requests.
            SendRequest(new PlayedCustomTrack(sioCom, trackId));
        }
        public void RateCustomTrack(string trackId, int stars, bool newVote)
        {
            SendRequest(new RateCustomTrack(sioCom, trackId, stars, newVote));
        }
        public void PostPlayerData(PostPlayerData.SendData data = null)
        {
            SendRequest(new PostPlayerData(sioCom, data));
        }
    }
}
