using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Meltetor;
using Meltetor.StateMachines;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// The state of a multiplayer match shared by the whole room. The phase ("State"), the race
/// settings ("GameContext", GameContext.Serialize) and the points of each player ("Score", by
/// player id) are room properties, so late joiners read them too. The master sends the commands
/// by RPC: load the race, start it, force the others ready, grant a join, clear the points and go
/// back to the lobby; every rider's arrival is sent to all. A normal return to the lobby gives the
/// arrived riders their points by finishing order.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class MultiGameStateController : JMonoSingleton<MultiGameStateController>, IInRoomCallbacks
{
    public const string PROP_STATE = "State";
    public const string PROP_GAME_CONTEXT = "GameContext";
    public const string PROP_SCORE = "Score";

    /// <summary>
    /// Seconds the other riders have to finish once the first one has arrived.
    /// </summary>
    public float raceEndDelay = 30f;

    /// <summary>
    /// Server time in milliseconds at which the master gave the start command; -1 before it.
    /// </summary>
    public int startCommandTime = -1;

    private MultiGameState _gameState = MultiGameState.Disconnected;
    private string _gameContextProp;
    private readonly Dictionary<string, int> _scores = new Dictionary<string, int>();
    private readonly List<(PlayerObserver, int)> _arrived = new List<(PlayerObserver, int)>();
    private double _firstArrivalTime = -1;
    private PhotonView _photonView;

    public event Action OnStartRaceRequested;
    public event Action OnGameContextChanged;

    /// <summary>
    /// The room's phase; Disconnected outside a room. Only the master sets it.
    /// </summary>
    public MultiGameState GameState
    {
        get
        {
            if (!PhotonNetwork.InRoom)
            {
                return MultiGameState.Disconnected;
            }
            MultiGameState state;
            if (Enum.TryParse(PhotonNetwork.CurrentRoom.CustomProperties[PROP_STATE] as string, out state))
            {
                return state;
            }
            return _gameState;
        }
        set
        {
            _gameState = value;
            if (PhotonNetwork.InRoom)
            {
                PhotonLauncher.SetCustomRoomProp(PROP_STATE, value.ToString());
            }
        }
    }

    /// <summary>
    /// True once the room holds its phase, which the room is created with.
    /// </summary>
    public bool GameStateExists
    {
        get { return PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PROP_STATE); }
    }

    /// <summary>
    /// The race settings as the room holds them (GameContext.Serialize), null outside a room.
    /// </summary>
    public string GameContextProp
    {
        get { return PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.CustomProperties[PROP_GAME_CONTEXT] as string : null; }
    }

    /// <summary>
    /// The riders arrived in this race with their time in milliseconds, fastest first.
    /// </summary>
    public List<(PlayerObserver, int)> Arrived
    {
        get { return _arrived; }
    }

    /// <summary>
    /// Seconds of race since the start line countdown ended; 0 before the start command.
    /// </summary>
    public float RaceTime
    {
        get
        {
            if (startCommandTime < 0)
            {
                return 0f;
            }
            return Mathf.Max(0f, (ServerTime - startCommandTime) * 0.001f - CountDown.waitTime);
        }
    }

    /// <summary>
    /// Seconds left before the race ends: the whole delay until someone arrives, then the rest of
    /// it, and 0 once every racing player has arrived.
    /// </summary>
    public int RaceEndsInSeconds
    {
        get
        {
            if (_firstArrivalTime < 0)
            {
                return Mathf.CeilToInt(raceEndDelay);
            }
            if (JMonoSingleton<MultiPlayerStateController>.Exists && JMonoSingleton<MultiPlayerStateController>.Instance.AllPlayersArrived)
            {
                return 0;
            }
            return Mathf.Max(0, Mathf.CeilToInt((float)(_firstArrivalTime + raceEndDelay - PhotonNetwork.Time)));
        }
    }

    /// <summary>
    /// Server time in milliseconds, kept positive so that -1 can mean "no start command".
    /// </summary>
    private static int ServerTime
    {
        get { return PhotonNetwork.ServerTimestamp & int.MaxValue; }
    }

    protected override void Awake()
    {
        base.Awake();
        _photonView = GetComponent<PhotonView>();
    }

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    private void Update()
    {
        // The master closes the race when the time after the first arrival is over.
        if (PhotonNetwork.IsMasterClient && _arrived.Count > 0 && GameState == MultiGameState.Race && RaceEndsInSeconds <= 0)
        {
            GameState = MultiGameState.Finished;
        }
    }

    /// <summary>
    /// Reads the room's phase, race settings and points. Changed race settings are put into
    /// Globals.GameContext and announced by OnGameContextChanged.
    /// </summary>
    public void Refresh()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        Hashtable props = PhotonNetwork.CurrentRoom.CustomProperties;
        MultiGameState state;
        if (Enum.TryParse(props[PROP_STATE] as string, out state))
        {
            _gameState = state;
        }
        ReadScores(props[PROP_SCORE] as string);
        ApplyGameContext(props[PROP_GAME_CONTEXT] as string);
    }

    /// <summary>
    /// The master publishes Globals.GameContext to the room.
    /// </summary>
    public void SetGameContext()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        _gameContextProp = Globals.GameContext.Serialize();
        PhotonLauncher.SetCustomRoomProp(PROP_GAME_CONTEXT, _gameContextProp);
    }

    private void ApplyGameContext(string context)
    {
        // Our own publication comes back too; it is not read again.
        if (string.IsNullOrEmpty(context) || context == _gameContextProp)
        {
            return;
        }
        _gameContextProp = context;
        try
        {
            if (!Globals.GameContext.Deserialize(context))
            {
                JLogError("Unreadable game context: " + context);
                return;
            }
        }
        catch (Exception e)
        {
            JLogError("Unreadable game context: " + context + " (" + e.Message + ")");
            return;
        }
        OnGameContextChanged?.Invoke();
    }

    /// <summary>
    /// The room's master starts with no points.
    /// </summary>
    public void InitScore()
    {
        _scores.Clear();
        WriteScores();
        Refresh();
    }

    /// <summary>
    /// Points of a player (its id), 0 for an unknown one.
    /// </summary>
    public int GetScoreForUser(string authId)
    {
        int points;
        if (authId != null && _scores.TryGetValue(authId, out points))
        {
            return points;
        }
        return 0;
    }

    private void ReadScores(string json)
    {
        _scores.Clear();
        if (string.IsNullOrEmpty(json))
        {
            return;
        }
        try
        {
            Dictionary<string, int> read = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
            if (read != null)
            {
                foreach (KeyValuePair<string, int> pair in read)
                {
                    _scores[pair.Key] = pair.Value;
                }
            }
        }
        catch (Exception e)
        {
            JLogError("Unreadable scores: " + json + " (" + e.Message + ")");
        }
    }

    private void WriteScores()
    {
        if (PhotonNetwork.InRoom)
        {
            PhotonLauncher.SetCustomRoomProp(PROP_SCORE, JsonConvert.SerializeObject(_scores));
        }
    }

    /// <summary>
    /// The master gives each arrived rider with an id points by place: the room size for the
    /// first, one less for each next place, and at least 1.
    /// </summary>
    private void AwardScores()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        ReadScores(PhotonNetwork.CurrentRoom.CustomProperties[PROP_SCORE] as string);
        for (int i = 0; i < _arrived.Count; i++)
        {
            PlayerObserver rider = _arrived[i].Item1;
            string id = rider != null ? rider.AuthId : null;
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }
            _scores[id] = GetScoreForUser(id) + Mathf.Max(1, PhotonRoomManager.MAXPLAYERCOUNT - i);
        }
        WriteScores();
    }

    /// <summary>
    /// Forgets the match when leaving the room.
    /// </summary>
    public void Cleanup()
    {
        _gameState = MultiGameState.Disconnected;
        _gameContextProp = null;
        startCommandTime = -1;
        _scores.Clear();
        ClearArrivals();
    }

    private void ClearArrivals()
    {
        _arrived.Clear();
        _firstArrivalTime = -1;
    }

    private void Send(string method, RpcTarget target, params object[] args)
    {
        if (_photonView == null)
        {
            _photonView = GetComponent<PhotonView>();
        }
        _photonView.RPC(method, target, args);
    }

    // ---- commands ----

    /// <summary>
    /// The master publishes the race settings, enters Loading and has every joined player load
    /// the race.
    /// </summary>
    public void TriggerLoadRaceCommand()
    {
        SetGameContext();
        GameState = MultiGameState.Loading;
        Send(nameof(RPCLoadRace), RpcTarget.All);
    }

    [PunRPC]
    private void RPCLoadRace()
    {
        // A player not granted a join yet goes to the race as a spectator by itself.
        if (!JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined)
        {
            return;
        }
        LoadRaceCommand();
    }

    /// <summary>
    /// Loads the race of the room's settings on this client.
    /// </summary>
    public void LoadRaceCommand()
    {
        Refresh();
        startCommandTime = -1;
        ClearArrivals();
        JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = Globals.photon.Spectator ? MultiPlayerState.LoadingAndSpectating : MultiPlayerState.LoadingAndRacing;
        JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("loading");
    }

    /// <summary>
    /// The master starts the race for everyone: the start line counts down from the command.
    /// </summary>
    public void TriggerRPCStartCommand()
    {
        GameState = MultiGameState.Race;
        Send(nameof(RPCStartCommand), RpcTarget.All, ServerTime);
    }

    [PunRPC]
    private void RPCStartCommand(int time)
    {
        startCommandTime = time;
        OnStartRaceRequested?.Invoke();
    }

    /// <summary>
    /// Tells everyone that a rider (player actor number or bot id) finished in timeMs.
    /// </summary>
    public void TriggerRPCArrivedCommand(int playerId, int timeMs)
    {
        Send(nameof(RPCArrivedCommand), RpcTarget.All, playerId, timeMs);
    }

    [PunRPC]
    private void RPCArrivedCommand(int playerId, int timeMs)
    {
        PlayerObserver rider = Globals.photon.GetPlayerObserverByID(playerId);
        if (rider == null)
        {
            JLogWarning("Arrival of unknown rider " + playerId);
            return;
        }
        foreach ((PlayerObserver, int) arrival in _arrived)
        {
            if (arrival.Item1 == rider)
            {
                return;
            }
        }
        _arrived.Add((rider, timeMs));
        _arrived.Sort((x, y) => x.Item2.CompareTo(y.Item2));
        if (_firstArrivalTime < 0)
        {
            _firstArrivalTime = PhotonNetwork.Time;
        }
    }

    /// <summary>
    /// The master makes the players still preparing ready.
    /// </summary>
    public void TriggerForceReadyCommand()
    {
        Send(nameof(RPCForceReady), RpcTarget.Others);
    }

    [PunRPC]
    private void RPCForceReady()
    {
        MultiPlayerStateController players = JMonoSingleton<MultiPlayerStateController>.Instance;
        if (players.PlayerState == MultiPlayerState.Preparing)
        {
            players.PlayerState = MultiPlayerState.Ready;
        }
    }

    /// <summary>
    /// The master lets the players waiting in the room's lobby join the next race.
    /// </summary>
    public void TriggerGrantJoin()
    {
        Send(nameof(RPCGrantJoin), RpcTarget.Others);
    }

    [PunRPC]
    private void RPCGrantJoin()
    {
        JMonoSingleton<MultiPlayerStateController>.Instance.hasJoined = true;
    }

    /// <summary>
    /// The master sets everyone's points back to zero.
    /// </summary>
    public void TriggerClearLeaderboard()
    {
        Send(nameof(RPCClearLeaderboard), RpcTarget.All);
    }

    [PunRPC]
    private void RPCClearLeaderboard()
    {
        _scores.Clear();
        if (PhotonNetwork.IsMasterClient)
        {
            WriteScores();
        }
    }

    /// <summary>
    /// The master ends the race for everyone and brings them back to the room's lobby; unless
    /// aborted, the arrived riders get their points first.
    /// </summary>
    public void TriggerReturnToLobbyCommand(bool abort)
    {
        if (!abort)
        {
            AwardScores();
        }
        GameState = MultiGameState.Lobby;
        Send(nameof(RPCReturnToLobby), RpcTarget.All, abort);
    }

    [PunRPC]
    private void RPCReturnToLobby(bool abort)
    {
        JLog("Return to lobby, abort=" + abort);
        startCommandTime = -1;
        ClearArrivals();
        Globals.photon.SpectacteWhileWaiting = false;
        BikeEngine.globalState = BikeEngine.State.Off;
        JMonoSingleton<PickupManager>.Instance.KillAllBots();
        JMonoSingleton<OpponentManager>.Instance.MultiplayerStopRace();
        JMonoSingleton<GameManager>.Instance.NotifyOnPlayerStopRacing();
        JMonoSingleton<MultiPlayerStateController>.Instance.PlayerState = MultiPlayerState.InLobby;
        // The race is taken down while the screen is black.
        Fades.FadeOut(1f, () =>
        {
            JMonoSingleton<OpponentManager>.Instance.ClearRaceOpponents(true);
            JMonoSingleton<PickupManager>.Instance.Cleanup();
            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("join");
            JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("ui");
        });
    }

    // ---- room callbacks ----

    public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        Refresh();
    }

    public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
    }

    public void OnPlayerEnteredRoom(Player newPlayer)
    {
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
    }
}
