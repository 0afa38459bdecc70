/*
 * Connects to Photon one second after start and keeps one PhotonView clone with a PlayerObserver
 * for each non-spectator player in the current room. Photon callbacks drive the flow: joining the
 * lobby publishes the local player's name, id, rank and description as custom properties. Joining
 * a room either sets up scoring as master client or starts JoinProcess, which waits to be granted
 * a place and falls back to spectating a race already in progress. Players entering or leaving add
 * or remove observers and raise OnPlayerListChanged. Disabling the component disconnects, and
 * enabling it after the first start reconnects; static helpers read and write room and player
 * properties as strings.
 */
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.Events;
using VRacer;

public class PhotonLauncher : Photon.Pun.MonoBehaviourPunCallbacks, IPhotonVRacerInterface
{
    /// <summary>
    /// Custom property keys; SetCustomMeProp stores every value as a string, and RefreshViews casts
    /// name, desc and skin back to string.
    /// </summary>
    public const string PROP_STATE = "PlayerState";
    public const string PROP_NAME = "name";
    public const string PROP_ID = "id";
    public const string PROP_RANK = "rank";
    public const string PROP_POSITION_IN_LOBBY = "lobbyPos";
    public const string PROP_SKIN = "skin";
    public const string PROP_DESC = "desc";
    public const string PROP_TIME = "time";

    [SerializeField] bool _spectator;
    public bool Spectator {
        get { return _spectator; }
        set { _spectator = value; }
    }

    /// <summary>
    /// Cleared on every room join; JoinProcess sets it only while the local player watches a race
    /// it could not join.
    /// </summary>
    public bool SpectacteWhileWaiting { get; set; }

    public GameObject voiceRecorder;
    GameObject _voice;

    /// <summary>
    /// Set in OnJoinedRoom; the enter and leave sounds play only once more than three seconds have
    /// passed since then.
    /// </summary>
    DateTime _joinRoomTime;
    public string roomCreateName = "joe";

    /// <summary>
    /// Cloned once per player by RefreshViews, so it must carry a PlayerObserver component.
    /// </summary>
    public PhotonView template;

    [Serializable]
    public class PlayerDesc {
        public string country = "us";
        public int rank = 1;
    }

    public bool voiceSupport = true;
   
    /// <summary>
    /// Cleared by Start after the first ConnectUsingSettings, so OnEnable, which Unity calls before
    /// Start, does not connect a second time.
    /// </summary>
    bool _firstStart = true;

    /// <summary>
    /// Keyed by ActorNumber; entries are destroyed together with their game objects in
    /// OnPlayerLeftRoom and OnLeftRoom.
    /// </summary>
    Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();

    public bool gameRoomsExist;
    public bool otherPlayersInVRacerLobby;
    List<RoomInfo> _roomList;

    public UnityEvent<string> OnJoinLeaveRoom;

    [Header("Debug")]
    [TextArea][SerializeField] string _roomProps;

    /// <summary>
    /// Handle of the running JoinProcess, stopped when the lobby is joined or the room is left so a
    /// stale wait cannot push states later.
    /// </summary>
    Coroutine _joinProcess;
    
    /// <summary>
    /// Spectators publish the SPECTATOR marker instead of a profile name, which makes RefreshViews
    /// skip creating a view for them.
    /// </summary>
    public string ConnectionName {
        get {
            if (!Spectator)
                return Globals.Profile.name;
            return SPECTATOR;
        }
    }

    /// <summary>
    /// In the editor a number from 0 to 999, drawn on first read and kept in _rnd, is appended, so
    /// id "abc" might become "abc417"; builds return the authentication id unchanged.
    /// </summary>
    protected string AuthId {
        get {
            if (_rnd == -1) 
                _rnd = UnityEngine.Random.Range(0, 1000);
            return AuthenticationService.Instance.PlayerInfo.Id + (Application.isEditor ? _rnd.ToString() : "");
        }
    }

    int _rnd = -1;
        
    private void Awake()
    {
        // LocalPlayer.NickName is taken from Globals.Profile while PhotonNetwork.NickName comes
        // from the loaded profile passed in.
        JMonoSingleton<ServerManager>.Instance.OnProfileLoaded += (profile) => {
            PhotonNetwork.LocalPlayer.NickName = Globals.Profile.name;
            PhotonNetwork.NickName = profile.name;
        };
        // The component starts out enabled, so Start runs (the first connection) and the
        // callbacks arrive; the OnGameTypeSet handler Start registers enables it again for
        // MultiPlayer games after a disconnect turned it off.
    }

    public event Action OnDisconnectedHandler;
    public event Action OnPlayerListChanged;

    /// <summary>
    /// Start runs once, so the game-type handler below is registered only once; it turns the
    /// component back on for multiplayer, which OnEnable answers by reconnecting.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);

        voiceRecorder.SetActive(true);

        PhotonNetwork.ConnectUsingSettings();

        _firstStart = false;

        Globals.OnGameTypeSet += (gameType) => {
            if (gameType == GameType.MultiPlayer)
                enabled = true;
        };
    }

    public static string lobbyName = "$LOBBY";

    private void Update()
    {
        if (PhotonNetwork.CurrentRoom != null)
            _roomProps = GetCustomRoomProp("GameContext");
        else
            _roomProps = "NotInRoom";
    }


    public override void OnEnable()
    {
        LogFeedback("Enabling photon");
        base.OnEnable();
        // Reconnects only after Start has made the first connection attempt and only when not
        // already connected and ready.
        if (!_firstStart && !PhotonNetwork.IsConnectedAndReady) {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Disconnects only when connected and ready; a connection still being set up is left as it
        // is.
        if (PhotonNetwork.IsConnectedAndReady) {
            PhotonNetwork.Disconnect();
        }
    }

    [ContextMenu("SimulateDisconnect")]
    void SimulateDisconnect()
    {
        PhotonNetwork.Disconnect();
    }

    void LogFeedback(string message)
    {
        JLogBase.Log(message, typeof(PhotonLauncher));

    }

    void SetState(string state)
    {
        // Does nothing when no StateManager exists; otherwise pushes onto the "photon" state
        // machine.
        if (JMonoSingleton<StateManager>.Exists) {
            JMonoSingleton<StateManager>.Instance.GetStateMachine("photon").PushState(state);
        }
    }

    /// <summary>
    /// Spectator is reset before PROP_NAME is written, so ConnectionName returns the profile name
    /// rather than the SPECTATOR marker.
    /// </summary>
    public override void OnJoinedLobby()
    {
        LogFeedback("<Color=Green>OnJoinedLobby</Color>");
        SetState("lobby");
        Globals.photon.Spectator = false;
        SetCustomMeProp(PROP_NAME, Globals.photon.ConnectionName);
        SetCustomMeProp(PROP_ID, AuthId);
        SetCustomMeProp(PROP_RANK, Ranking.GetPlayerRank().ToString());
        SetCustomMeProp(PROP_DESC, JsonConvert.SerializeObject(
            new PlayerDesc {
                country = Globals.Profile.countryCode,
                rank = Ranking.GetPlayerRank()
            }));
        // The lobby position is published as "-1" here; the master client assigns real positions
        // when players enter a room.
        SetCustomMeProp(PROP_POSITION_IN_LOBBY, "-1");
        JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined = false;
        // Stops any JoinProcess left over from a previous room.
        if (_joinProcess != null) {
            StopCoroutine(_joinProcess);
            _joinProcess = null;
        }
    }

    public override void OnConnectedToMaster()
    {
        LogFeedback("<Color=Green>OnConnected</Color>");

        JServices.Get<IPhotonRoomManager>().Activate(true);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        LogFeedback($"<Color=Red>OnDisconnectedFromPhoton({cause})</Color>");
        // The component disables itself only when a handler is subscribed; OnDisable then skips
        // Disconnect because the client is no longer connected and ready.
        if (OnDisconnectedHandler != null) {
            OnDisconnectedHandler();
            enabled = false;
        }
    }
    public override void OnJoinedRoom()
    {   
        JServices.Get<IIKTracker>().Clear();
        _joinRoomTime = DateTime.Now;
        LogFeedback($"<Color=Green>OnJoinedRoom</Color> {PhotonNetwork.CurrentRoom.Name} with {PhotonNetwork.CurrentRoom.PlayerCount} Player(s)");

        OnJoinLeaveRoom?.Invoke(PhotonNetwork.CurrentRoom.Name);

        Globals.photon.SpectacteWhileWaiting = false;

        // Race opponents are cleared only in multiplayer games.
        if (Globals.GameType == GameType.MultiPlayer)
            JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(true);
        
        // The master client scores the room and takes lobby position 0 immediately; every other
        // client has to wait in JoinProcess for the master to grant it a place.
        if (PhotonNetwork.IsMasterClient) {
            JMonoSingleton<MultiGameStateController>.Instance.InitScore();
            JMonoSingleton<MultiPlayerStateController>.Instance.AssignLobbyPosition(PhotonNetwork.LocalPlayer.ActorNumber, 0);
            JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined = true;
        }
        else {
            _joinProcess = StartCoroutine(JoinProcess());
        }

        // Creates observers for everyone already in the room, including the local player.
        RefreshViews();

        Globals.MainBike.Visible = false;
    }

    /// <summary>
    /// Waits for the shared game state, refreshes it, then waits while the game is in Lobby and no
    /// place has been granted. When the loop ends without hasJoined, the race has started without
    /// this player: a notification is shown, and if there is still no place after three seconds the
    /// player switches to spectating, loads the track, waits until hasJoined turns true, and then
    /// pushes "join" on the ui machine.
    /// </summary>
    IEnumerator JoinProcess()
    {
        while (!JMonoSingleton<MultiGameStateController>.Instance.GameStateExists)
            yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        JMonoSingleton<MultiGameStateController>.Instance.Refresh();

        // Ends either when the master grants a place (hasJoined) or when the game leaves the Lobby
        // state.
        while (JMonoSingleton<MultiGameStateController>.Instance.GameState == MultiGameState.Lobby && !JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined)
            yield return new WaitForEndOfFrame();

        if (!JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined) {

            JMonoSingleton<LobbyManager>.Instance.SendMessageToSelf(JMonoSingleton<LocalizationManager>.Instance.Get(
                "multiplayer.raceInProgressNotification"), false);

            yield return new WaitForSeconds(3);

            // A place may have been granted during the three-second notice, in which case
            // spectating is skipped.
            if (!JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined) {
                JMonoSingleton<MultiGameStateController>.Instance.Refresh();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                LogFeedback("Switching to spectator mode, track= " + JMonoSingleton<MultiGameStateController>.Instance.GameContextProp);
                Globals.photon.SpectacteWhileWaiting = true;
                JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.LoadingAndSpectating;

                var gameState = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");

                gameState.PushState("loading");

                // Waits until loading on the "game" machine reaches its "ui" state before
                // spectating starts.
                while (gameState.CurrentStateId != "ui")
                    yield return new WaitForEndOfFrame();

                yield return new WaitForSeconds(1f);
                Debug.Log("watching replay");

                while (!JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined)
                    yield return new WaitForEndOfFrame();

                Debug.Log("leaving replay");

                Globals.photon.SpectacteWhileWaiting = false;
                Debug.Log($"ui={JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentStateId}, game={gameState.CurrentStateId}");
                yield return new WaitForEndOfFrame();

                JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("join");
            }
        }
    }

    /// <summary>
    /// Clears every view and observer, stops JoinProcess, and republishes the profile name, undoing
    /// a spectator marker.
    /// </summary>
    public override void OnLeftRoom()
    {
        JServices.Get<IIKTracker>().Clear();
        OnJoinLeaveRoom?.Invoke(null);
        SetCustomMeProp(PROP_NAME, Globals.Profile.name);

        foreach (KeyValuePair<int,PhotonView> view in _views)
            Destroy(view.Value.gameObject);
        _views.Clear();
        _players.Clear();
        if(OnPlayerListChanged != null)
            OnPlayerListChanged();

        if (_joinProcess != null) {
            StopCoroutine(_joinProcess);
            _joinProcess = null;
        }
    }

    public bool IsInGameRoom { get { return PhotonNetwork.IsConnectedAndReady && PhotonNetwork.CurrentRoom != null; } }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Observers for new players are created before the master assigns lobby positions and
        // grants a place.
        Debug.Log($"connected: {newPlayer.NickName} / {newPlayer.CustomProperties[PROP_NAME]}");

        RefreshViews();

        if (PhotonNetwork.IsMasterClient) {
            JMonoSingleton<MultiPlayerStateController>.Instance.AssignPlayerPositionInLobby(newPlayer);
            // Joining is granted only while the game is still in Lobby; players arriving mid-race
            // run into JoinProcess's spectator fallback.
            if (JMonoSingleton<MultiGameStateController>.Instance.GameState == MultiGameState.Lobby) {
                JMonoSingleton<MultiGameStateController>.Instance.TriggerGrantJoin();
            }
        }

        if ((DateTime.Now.Subtract(_joinRoomTime).TotalSeconds > 3)) {
            JServices.Get<ISoundManager>().Play(SoundEvent.UI_IncomingPlayer, null);
        }

        OnNewPlayerConnected?.Invoke(newPlayer);
    }

    public event Action<Player> OnNewPlayerConnected;


    public override void OnPlayerLeftRoom(Player newPlayer)
    {
        Debug.Log($"disconnected: {newPlayer.NickName} / {newPlayer.CustomProperties[PROP_NAME]}");

        if ((DateTime.Now.Subtract(_joinRoomTime).TotalSeconds > 3)) {
            JServices.Get<ISoundManager>().Play(SoundEvent.UI_PlayerLeft, null);
        }


        // Players that never got a view, such as spectators, are ignored and OnPlayerListChanged
        // is not raised for them.
        if (_views.ContainsKey(newPlayer.ActorNumber)) {
            Destroy(_views[newPlayer.ActorNumber].gameObject);
            _views.Remove(newPlayer.ActorNumber);
            foreach (PlayerObserver o in _players)
                if (o.playerId == newPlayer.ActorNumber) {
                    // Returning straight after Remove keeps the foreach from stepping through the
                    // list it has just modified.
                    _players.Remove(o);
                    if (OnPlayerListChanged != null)
                        OnPlayerListChanged();
                    return;
                }
        }
    }

    public void CreateRoom()
    {
        Debug.LogError("not implemented");
    }

    public void JoinRoom(string roomName)
    {
        Debug.LogError("not implemented");
    }

    public void LeaveGameRoom()
    {
        Debug.LogError("not implemented");
    }

    public bool IsVoiceChatEnabled { get { return _voice != null; } }

    [SerializeField] List<PlayerObserver> _players = new List<PlayerObserver>();
    /// <summary>
    /// Looks up PhotonNetwork.MasterClient among _virtualPlayers rather than _players and returns
    /// the marker string when none matches.
    /// </summary>
    public string MasterClientName {
        get {
            foreach (PlayerObserver o in _virtualPlayers) {
                if (o.PhotonPlayer == PhotonNetwork.MasterClient)
                    return o.playerName;
            }
            return "NO MASTER CLIENT";
        }
    }

    public List<PlayerObserver> Players { get { return _players; } }
    /// <summary>
    /// Builds a new list on each read; later changes to _players do not affect it.
    /// </summary>
    public List<PlayerObserver> OtherPlayers {
        get {
            List<PlayerObserver> other = new List<PlayerObserver>();
            foreach (PlayerObserver o in _players) {
                if (o.playerId != PhotonNetwork.LocalPlayer.ActorNumber)
                    other.Add(o);
            }
            return other;
        }
    }


    [SerializeField] List<PlayerObserver> _virtualPlayers = new List<PlayerObserver>();
    public List<PlayerObserver> VirtualPlayers { get { return _virtualPlayers; } }
    /// <summary>
    /// Null until RefreshViews has created the local player's observer, and it stays null while
    /// spectating.
    /// </summary>
    public PlayerObserver Me { 
        get {
            foreach (PlayerObserver po in _players)
                if (po.playerId == PhotonNetwork.LocalPlayer.ActorNumber) {
                    return po;
                }
            return null;
        } 
    }

    public Player GetPlayerByID(int id)
    {
        foreach (Player p in PhotonNetwork.PlayerList)
            if (p.ActorNumber == id)
                return p;
        return null;
    }
    /// <summary>
    /// Searches _virtualPlayers, unlike Players and OtherPlayers, which use _players.
    /// </summary>
    public PlayerObserver GetPlayerObserverByID(int id)
    {
        foreach (PlayerObserver p in _virtualPlayers)
            if (p.playerId == id)
                return p;
        return null;
    }

    /// <summary>
    /// Scans the room's properties, comparing each key as a string, and returns the value's
    /// ToString(); it logs and returns null when not in a room or when the key is absent.
    /// </summary>
    public static string GetCustomRoomProp(string key)
    {
        if (PhotonNetwork.IsConnectedAndReady &&  PhotonNetwork.CurrentRoom != null) {
            foreach (DictionaryEntry de in PhotonNetwork.CurrentRoom.CustomProperties) {
                if ((de.Key as string) == key)
                    return de.Value.ToString();
            }
        }
        Debug.Log($"GetCustomRoomProp {key} not found, connected={PhotonNetwork.IsConnectedAndReady} room={PhotonNetwork.CurrentRoom}");
        return null;
    }

    /// <summary>
    /// CurrentRoom is used without a check, so this must only be called while in a room.
    /// </summary>
    public static void SetCustomRoomProp(string key, string value)
    {
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { key, value } });
    }

    /// <summary>
    /// Returns null when not in a room, when no player has that ActorNumber, or when that player
    /// lacks the key.
    /// </summary>
    public static string GetCustomPlayerProp(int playerId, string key)
    {
        if (PhotonNetwork.IsConnectedAndReady && PhotonNetwork.CurrentRoom != null) {
            for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++) {
                Photon.Realtime.Player player = PhotonNetwork.PlayerList[i];
                if ((player.ActorNumber == playerId) && player.CustomProperties.ContainsKey(key))
                    return player.CustomProperties[key].ToString();
            }
        }
        return null;
    }

    public static void SetCustomMeProp(string key, string value)
    {
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { key, value } });
    }

    /// <summary>
    /// Returns null outside a room even though the local player's properties are also set while in
    /// the lobby.
    /// </summary>
    public static string GetCustomMeProp(string key)
    {
        if (PhotonNetwork.IsConnectedAndReady && PhotonNetwork.CurrentRoom != null) {
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(key))
                return PhotonNetwork.LocalPlayer.CustomProperties[key].ToString();
        }
        return null;
    }

    [ContextMenu("DebugRoomProps")]
    void DebugRoomProps()
    {
        Debug.Log($"player count = {PhotonNetwork.PlayerList.Length}");

        Debug.Log($"Room name={PhotonNetwork.CurrentRoom.Name}, max players={PhotonNetwork.CurrentRoom.MaxPlayers}, player count={PhotonNetwork.CurrentRoom.PlayerCount}");
        foreach (DictionaryEntry de in PhotonNetwork.CurrentRoom.CustomProperties) {
            Debug.Log($"{de.Key} {de.Value}");
        }
    }

    public const string SPECTATOR = "_spectator_";
    /// <summary>
    /// The desc is parsed for every player, but a view is created only for actors not yet in _views
    /// whose name is not SPECTATOR. The ViewID is ActorNumber times MAX_VIEW_IDS, so if that
    /// constant is 1000, actor 3 gets ViewID 3000. The clone is named "Net_3_&lt;name&gt;".
    /// </summary>
    private void RefreshViews()
    {
        for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++) {
            Player player = PhotonNetwork.PlayerList[i];
            string playerName = (string)player.CustomProperties[PROP_NAME];
            PlayerDesc desc = string.IsNullOrEmpty((string)player.CustomProperties[PROP_DESC]) ? new PlayerDesc() : 
                        JsonConvert.DeserializeObject<PlayerDesc>((string)player.CustomProperties[PROP_DESC]);
            if (!_views.ContainsKey(player.ActorNumber) && playerName != SPECTATOR) {
                _views[player.ActorNumber] = Instantiate<PhotonView>(template);
                _views[player.ActorNumber].ViewID = player.ActorNumber * PhotonNetwork.MAX_VIEW_IDS;
                PlayerObserver viewComp = _views[player.ActorNumber].GetComponent<PlayerObserver>();
                viewComp.playerId = player.ActorNumber;
                viewComp.playerName = playerName;

                viewComp.xpRank = desc.rank;
                viewComp.country = desc.country;
                viewComp.name = string.Format("Net_{0}_{1}", player.ActorNumber, playerName);
                viewComp.skin = (string)player.CustomProperties[PROP_SKIN];
                viewComp.owner = player.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber;
                
                _players.Add(viewComp);

                if (OnPlayerListChanged != null)
                    OnPlayerListChanged();
            }
        }
    }

    /// <summary>
    /// Picks the lowest ActorNumber in the player list, so actors 5, 2 and 7 give actor 2; this
    /// need not match PhotonNetwork.MasterClient.
    /// </summary>
    public Player Master {
        get {
            Player[] players = PhotonNetwork.PlayerList;
            if (players == null || players.Length == 0) {
                return null;
            }
            Player sm = players[0];
            for (int i = 1; i < players.Length; i++) {
                if (players[i].ActorNumber < sm.ActorNumber)
                {
                    sm = players[i];
                }
            }
            return sm;
        }
    }

    /// <summary>
    /// True only in a room where the local player has the lowest ActorNumber.
    /// </summary>
    public bool IsMaster { get { return IsInGameRoom && Master == PhotonNetwork.LocalPlayer; } }
}
