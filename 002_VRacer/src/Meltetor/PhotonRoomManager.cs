/*
 * Handles Photon lobby and room membership as the `IPhotonRoomManager` service. `Activate` joins
 * or leaves the lobby, and `OnRoomListUpdate` merges Photon's incremental updates into
 * `_roomList`. The join and create methods store success and error callbacks, then issue Photon
 * calls whose results arrive in the callback overrides. `_onJoinedFailed` is replaced per join
 * path, so a failed random join moves on to the next candidate. Progress is pushed to the "photon"
 * state machine (none, lobby, room, gameroom). Kicks are counted per room name, and a third kick
 * bars that room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using UnityEngine;
using Photon;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

using Meltetor;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Meltetor.StateMachines;

namespace Meltetor
{
    public class PhotonRoomManager : MonoBehaviourPunCallbacks, IService, IPhotonRoomManager
    {
        /// <summary>
        /// Capacity of rooms created here, and the limit a random join checks against, including
        /// reserved slots.
        /// </summary>
        public static int MAXPLAYERCOUNT = 6;
        /// <summary>
        /// Room property key holding the invite code. `SetProps` exposes it to the lobby, so listed
        /// rooms can be matched by code.
        /// </summary>
        public static string CODE_PROP = "C";
        /// <summary>
        /// Room property key holding the number of slots reserved for invited players. Random join
        /// counts these as taken, and `ConsumeReservedSlot` decrements it.
        /// </summary>
        private static string RESERVED_PROP = "RS";

        [SerializeField]private bool _active;

        /// <summary>
        /// True only for invite-code joins. It tells `OnJoinedRoom` to consume one reserved slot.
        /// </summary>
        private bool _joinInvited;
        /// <summary>
        /// Invoked by `OnJoinRoomFailed`. During a random join it points at `TryJoinRandomRoom`, so
        /// each failure tries the next room.
        /// </summary>
        private Action<short> _onJoinedFailed;
        private Action _success;
        private Action<short> _error;

        private string _lastRoomCode;
        /// <summary>
        /// Set when joining as a non-master client. `Update` watches for this client becoming
        /// master.
        /// </summary>
        private bool _checkBecameMasterClient;

        [Header("Debug")]
        [SerializeField] private bool _inLobby;
        [SerializeField] private bool _publicRoomExists;

        private VRacer.UI.View.UIPopupController _host;

        public event Action OnReceivedList;
        public event Action OnConnectedToRoom;
        public event Action OnDisconnectedFromRoom;

        /// <summary>
        /// A room counts as barred once its name has exactly three kicks recorded by
        /// `KickedFromRoom`.
        /// </summary>
        protected bool Banned(string room) => _kickedFromList.ContainsKey(room) && _kickedFromList[room] == 3;

        public bool PublicRoomExists
        {
            get
            {
                // Derived from the current list size. The `_publicRoomExists` field is only a copy
                // for the inspector.
                return _roomList.Count > 0;
            }
        }

        public bool InLobby
        {
            get
            {
                return _inLobby;
            }
        }

        /// <summary>
        /// Used as the room name when creating, and as the code searched for when joining by
        /// invite. `OnJoinedRoom` overwrites it with the joined room's code.
        /// </summary>
        public string InviteCode
        {
            get; set;
        }

        public bool HasLastRoom
        {
            get
            {
                return !string.IsNullOrEmpty(_lastRoomCode);
            }
        }

        public List<RoomInfo> RoomList
        {
            get
            {
                // Returns the live list, so callers see later updates and the in-place sort done
                // by `JoinRandomRoom`.
                return _roomList;
            }
        }

        List<RoomInfo> _randomRoomsToTry = new List<RoomInfo>();
        /// <summary>
        /// Kick counts keyed by room name. They persist for the lifetime of this component.
        /// </summary>
        Dictionary<string, int> _kickedFromList = new Dictionary<string, int>();
        List<RoomInfo> _roomList = new List<RoomInfo>();

        void Awake()
        {
            RegisterService();
        }

        void Start()
        {
            SetState("none");

            // Multiplayer activates only when Photon is already connected and ready. Other game
            // types deactivate only if the photon state machine is not already in "none".
            Globals.OnGameTypeSet += (x) => {
                //check if active state is correct, connect/disconnect if 
                //active photon when is multiplayer
                if(x == GameType.MultiPlayer && PhotonNetwork.IsConnectedAndReady)
                {
                    Activate(true);
                }
                else if(x != GameType.MultiPlayer && StateManager.Exists && StateManager.Instance.GetStateMachine("photon").CurrentStateId != "none")
                {
                    Activate(false);
                }
            };
        }

        void Update()
        {
            // Runs once after this client, having joined as non-master, becomes master while in a
            // room. The host popup appears only if the UI is in "join" at that moment.
            if(PhotonNetwork.InRoom && _checkBecameMasterClient && PhotonNetwork.IsMasterClient)
            {
                _checkBecameMasterClient = false;
                //show host UI if in state join
                if(StateManager.Instance.GetStateMachine("ui").CurrentStateId == "join")
                {
                    _host = LobbyManager.Instance.DisplayPopup(new PopupContext("", "multiplayer host", Meltetor.UI.Interface.PopupContext.Mode.BUSY));

                    //when something goes wrong, destroy popup after 5 secs
                    Globals.Instance.Wait(5f, () => {
                        if(_host != null)
                        {
                            _host.Dispose();
                        }
                    });
                }
            }
        }

        public void RegisterService()
        {
            JServices.Register<IPhotonRoomManager>(this);
        }

        void OnDestroy()
        {
            JServices.Unregister<IPhotonRoomManager>(this);
        }

        /// <summary>
        /// Activates the photon launcher, and sets everything up to allow connections.
        /// </summary>
        public void Activate(bool state)
        {
    		_active = state;
            Log("Activate: " + state);

            //connect to photon lobby
            if(state)
            {
                // The result arrives in `OnJoinedLobby`, which sets the "lobby" state and clears
                // the room list.
                PhotonNetwork.JoinLobby();
            }
            else
            {
                // Local lobby flags, state and room list are reset immediately rather than in
                // `OnLeftLobby`.
                _inLobby = false;
                PhotonNetwork.LeaveLobby();
                SetState("none");
                _roomList.Clear();
                _publicRoomExists = false;
            }
        }

        /// <summary>
        /// Tries the listed rooms from the emptiest on, and creates a room when none can be joined.
        /// </summary>
        public void JoinRandomRoom(Action success, Action<short> error)
        {
            if (!PhotonNetwork.IsConnectedAndReady)
            {
                Log("Photon is not ready");
                return;
            }

            _success = success;
            _error = error;
            _joinInvited = false;

            // Sorts `_roomList` itself by ascending player count, so the emptiest rooms are tried
            // first.
            _roomList.Sort((x, y) => {
                return x.PlayerCount.CompareTo(y.PlayerCount);
            });

            //copy list
            _randomRoomsToTry.Clear();
            foreach(var item in _roomList)
            {
                _randomRoomsToTry.Add(item);
            }

            // The argument only fills the short parameter that lets `TryJoinRandomRoom` double as
            // the join-failure handler.
            TryJoinRandomRoom(0);
        }

        /// <summary>
        /// Joins with the invite code, which has to be set before called.
        /// </summary>
        public void JoinWithInviteCode(Action success, Action<short> error)
        {
            if(!PhotonNetwork.IsConnectedAndReady)
            {
                return;
            }

            _success = success;
            _error = error;
            _joinInvited = true;

            // A failed invite join forwards Photon's return code to the caller's error callback.
            _onJoinedFailed = (msg) => {
                Log(string.Format("Failed to join invited room: {0}, msg={1}", InviteCode, msg));
                error?.Invoke(msg);
            };

            // First looks for a listed public room whose code matches and which is not barred. The
            // first match is joined.
            for(int i = 0; i < _roomList.Count; i++)
            {
                if(((string)_roomList[i].CustomProperties[CODE_PROP]) == InviteCode && !Banned(_roomList[i].Name))
                {
                    PhotonNetwork.JoinRoom(_roomList[i].Name);
                    return;
                }
            }

            // Created rooms use their invite code as room name, so unlisted private rooms can
            // still be joined by name. The bar check also uses the code as the room name.
            if(!Banned(InviteCode))
            {
                Log("Couldn't find room with code: " + InviteCode + ", try private rooms");
                PhotonNetwork.JoinRoom(InviteCode);
            }
            else
            {
                // A barred code fails locally with `JoinFailedFoundExcludedUserId`, without any
                // server request.
                _onJoinedFailed(Photon.Realtime.ErrorCode.JoinFailedFoundExcludedUserId);
            }
        }

        public void CreateRoom(int reserveSlots, bool isPrivate, Action success, Action<short> error)
        {
            if(!PhotonNetwork.IsConnectedAndReady)
            {
                return;
            }

            _success = success;
            _error = error;
            _joinInvited = false;

            PhotonLauncher.SetCustomMeProp("name", Globals.photon.ConnectionName);

            // The room is named after `InviteCode`, which must be set beforehand, for example by
            // `GenerateInviteCode`. A creation failure is reported through `OnCreateRoomFailed`,
            // not `_onJoinedFailed`.
            PhotonNetwork.CreateRoom(InviteCode, SetProps(InviteCode, isPrivate, reserveSlots));
        }

        public void LeaveRoom()
        {
            PhotonNetwork.LeaveRoom(true);
        }

        /// <summary>
        /// Counts the kick for the current room before leaving. Two seconds later it shows a
        /// localized "kicked" message, or "banned" on the third kick. Example: counts 1 and 2 show
        /// "kicked"; at 3 `Banned` is true and both join paths skip this room.
        /// </summary>
        public void KickedFromRoom()
        {
            string room = PhotonNetwork.CurrentRoom.Name;
            if(!_kickedFromList.ContainsKey(room))
            {
                _kickedFromList[room] = 0;
            }
            _kickedFromList[room]++;

            PhotonNetwork.LeaveRoom(true);
            StartCoroutine(Wait(() => {
                LobbyManager.Instance.SendMessageToSelf(LocalizationManager.Instance.Get("messages." + (_kickedFromList[room] == 3 ? "banned" : "kicked")));
            }));
        }

        IEnumerator Wait(Action callback)
        {
            yield return new WaitForSeconds(2);
            callback();
        }

        /// <summary>
        /// Rejoins through the invite path using the code of the last joined room, so a reserved
        /// slot is consumed. `HasLastRoom` tells whether a code exists.
        /// </summary>
        public void JoinAgain(Action success, Action<short> error)
        {
            InviteCode = _lastRoomCode;
            JoinWithInviteCode(success, error);
        }

        public string GenerateInviteCode()
        {
            // The integer `Random.Range` excludes the maximum, so codes run from 100000 to 999999
            // and always have six digits.
            InviteCode = UnityEngine.Random.Range(100000, 1000000).ToString();
            return InviteCode;
        }

        public void ClearInviteCode()
        {
            InviteCode = "";
        }

        /// <summary>
        /// Photon sends only changed rooms. Each entry replaces the cached room with the same name,
        /// or removes it when flagged removed or empty; unknown names are appended.
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            foreach(var item in roomList)
            {
                bool invalid = false;

                for(int i = 0; i < _roomList.Count; i++)
                {
                    if(_roomList[i].Name == item.Name)
                    {
                        invalid = true;

                        if(item.RemovedFromList || item.PlayerCount == 0)
                        {
                            _roomList.RemoveAt(i);
                        }
                        else
                        {
                            _roomList[i] = item;
                        }
                        // Setting `i` to `Count` ends the inner loop after the first name match.
                        i = _roomList.Count;
                    }
                }

                if(!invalid)
                {
                    _roomList.Add(item);
                }
                
                // Drops every empty room. Decrementing `i` rechecks the index after `RemoveAt`
                // shifts later entries down. This sweep runs once per update entry.
                for(int i = 0; i < _roomList.Count; i++)
                {
                    if(_roomList[i].PlayerCount == 0)
                    {
                        _roomList.RemoveAt(i);
                        i--;
                    }
                }
            }

            Log(string.Format("Room list update, count = {0}", _roomList.Count));
            Log(RoomListDebug());

            _publicRoomExists = PublicRoomExists;
            OnReceivedList?.Invoke();
        }

        public override void OnJoinedLobby()
        {
            Log("OnJoinedLobby");
            _inLobby = true;

            SetState("lobby");
            // The list is cleared on each lobby join, so following updates rebuild it from
            // scratch.
            _roomList.Clear();
        }

        public override void OnLeftLobby()
        {
            Log("OnLeftLobby");
            _inLobby = false;
        }

        public override void OnJoinedRoom()
        {
            _inLobby = false;

            Log("OnJoinedRoom:" + RoomInfoDebug(PhotonNetwork.CurrentRoom));

            AnalyticsManager.Instance.LogJoinRoom(PhotonNetwork.CurrentRoom.PlayerCount);

            // The code comes from the room's own property, so joining a listed room by name still
            // sets the code for sharing and for `JoinAgain`.
            InviteCode = (string)PhotonNetwork.CurrentRoom.CustomProperties[CODE_PROP];
            _lastRoomCode = InviteCode;

            _checkBecameMasterClient = !PhotonNetwork.IsMasterClient;

            // Only invited joins consume a reserved slot. Random joins already counted
            // reservations as occupied.
            if(_joinInvited)
            {
                ConsumeReservedSlot();
            }

            SetState("gameroom");

            OnConnectedToRoom?.Invoke();
            _success?.Invoke();
        }

        public override void OnLeftRoom()
        {
            OnDisconnectedFromRoom?.Invoke();
            // Rejoining the lobby after leaving a room resumes room list updates.
            PhotonNetwork.JoinLobby();
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            _onJoinedFailed?.Invoke(returnCode);
        }

        public override void OnCreatedRoom()
        {
            SetState("room");
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            // A fresh code is generated so the next `CreateRoom` uses a different room name.
            GenerateInviteCode();
            _error?.Invoke(returnCode);
        }

        /// <summary>
        /// Pushes onto the "photon" state machine. When no `StateManager` exists, nothing happens.
        /// </summary>
        void SetState(string state)
        {
            if(StateManager.Exists)
            {
                StateManager.Instance.GetStateMachine("photon").PushState(state);
            }
        }

        public void ConsumeReservedSlot()
        {
            _joinInvited = false;
            
            var currentProperties = PhotonNetwork.CurrentRoom.CustomProperties;
            // The stored value must be an int, which `SetProps` provides. Example: 2 becomes 1,
            // and 0 stays 0. The whole property table is written back.
            currentProperties[RESERVED_PROP] = Mathf.Max(0, (int)currentProperties[RESERVED_PROP] - 1);
            PhotonNetwork.CurrentRoom.SetCustomProperties(currentProperties);
        }

        private string RoomListDebug()
        {
            // Entries are joined with a newline and dash, and the first entry has no prefix.
            var result = "";
            foreach(var item in _roomList)
            {
                if(!string.IsNullOrEmpty(result))
                {
                    result += "\n-";
                }
                result += RoomInfoDebug(item);
            }
            return result;
        }

        private string RoomInfoDebug(RoomInfo item)
        {
            // Format: "name (players/max)", followed by each custom property as ", key=value".
            string debug = string.Format("{0} ({1}/{2})", item.Name, item.PlayerCount, MAXPLAYERCOUNT);
            foreach (System.Collections.DictionaryEntry c in item.CustomProperties)
            {
                debug += ", " + c.Key?.ToString() + "=" + c.Value?.ToString();
            }
            return debug;
        }

        private string RoomInfoDebug(Room item)
        {
            string debug = string.Format("{0} ({1}/{2})", item.Name, item.PlayerCount, MAXPLAYERCOUNT);
            foreach (System.Collections.DictionaryEntry c in item.CustomProperties)
            {
                debug += ", " + c.Key?.ToString() + "=" + c.Value?.ToString();
            }
            return debug;
        }

        /// <summary>
        /// Takes candidates from the front of the queue. It skips any that are null, no longer
        /// listed, full once reservations are counted, or barred, and joins the first remaining
        /// one. When the queue is empty, it creates a new public room with a fresh code and
        /// replaces the retry handler, so a further join failure goes to the error callback.
        /// </summary>
        private void TryJoinRandomRoom(short msg)
        {
            Log("_randomRoomsToTry " + (_randomRoomsToTry != null) + " " + (_roomList != null));

            if(_randomRoomsToTry.Count == 0)
            {
                Log("No random room to try");

                _onJoinedFailed = (e) => {
                    Log(string.Format("Couldn't create random room: {0}", e));
                    _error?.Invoke(e);
                };

                GenerateInviteCode();
                PhotonNetwork.CreateRoom(InviteCode, SetProps(InviteCode, false));
                return;
            }

            RoomInfo randomRoom = _randomRoomsToTry[0];
            _randomRoomsToTry.RemoveAt(0);

            Log("Try room " + (randomRoom != null));

            if(randomRoom != null && _roomList.Contains(randomRoom))
            {
                object reserved = randomRoom.CustomProperties != null ? randomRoom.CustomProperties[RESERVED_PROP] : null;
                int extraReserved = 0;

                if(reserved != null)
                {
                    Log(reserved.ToString());
                    // A reservation value that is not numeric leaves `extraReserved` at 0.
                    int.TryParse(reserved.ToString(), out extraReserved);
                }

                // Example: 3 players + 2 reserved = 5 < 6, so the room is joined. 4 + 2 = 6, so
                // the next candidate is tried.
                if(randomRoom.PlayerCount + extraReserved < MAXPLAYERCOUNT && !Banned(randomRoom.Name))
                {
                    _onJoinedFailed = TryJoinRandomRoom;
                    PhotonNetwork.JoinRoom(randomRoom.Name);
                }
                else
                {
                    TryJoinRandomRoom(0);
                }
            }
            else
            {
                TryJoinRandomRoom(0);
            }
        }

        /// <summary>
        /// Private rooms are hidden from the lobby listing. The code and reservation count are
        /// exposed to lobby clients, and the room starts with an empty "GameContext" and the Lobby
        /// game state.
        /// </summary>
        private RoomOptions SetProps(string c, bool isPrivateRoom, int slots = 0)
        {
            RoomOptions options = new RoomOptions() {
                MaxPlayers = MAXPLAYERCOUNT,
                IsVisible  = !isPrivateRoom,
                CustomRoomPropertiesForLobby = new string[] {CODE_PROP, RESERVED_PROP}
            };

            ExitGames.Client.Photon.Hashtable table = new ExitGames.Client.Photon.Hashtable()
            {
                {CODE_PROP, c},
                {RESERVED_PROP, slots},
                {"GameContext", ""},
                {"State", MultiGameState.Lobby.ToString()},
            };

            options.CustomRoomProperties = table;

            return options;
        }

        void Log(string message)
        {
            JLogBase.Log(message, typeof(PhotonRoomManager));
        }
    }
}
