using System;
using Meltetor;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using VRacer.DataModel;

/// <summary>
/// A rider of the multiplayer room as this client sees it: a player (PhotonLauncher makes one per
/// room player, with the actor number as playerId) or a bot (PickupManager makes them, with a view
/// id as playerId). Its PhotonView observes it: the owner writes the state of the bike it rides
/// (and the local player's head and hands, for the lobby avatars), the others read it into state,
/// which drives their copy of that bike. While it lives it is one of
/// PhotonLauncher.VirtualPlayers. The rider's bike is the main bike for the local player; for a
/// remote player or a bot it is a race bike made once a race is loaded (AI for the bots this
/// client owns, networked otherwise). In the room's lobby a bike model of its skin is shown under
/// BikeForMenuHolder.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class PlayerObserver : VoiceChatObserver, IPunObservable
{
    public PlayerRemoteState state = new PlayerRemoteState();
    public string playerName;
    public string country = "us";
    public int xpRank = 1;
    /// <summary>
    /// The bike skin: BikeSkin.Serialize2 for a bot, a compressed livery for a player.
    /// </summary>
    public string skin;
    public bool bot;
    /// <summary>
    /// Where a bot's race bike starts.
    /// </summary>
    public Vector3 startPosition;
    public Quaternion startRotation = Quaternion.identity;
    /// <summary>
    /// The bike model shown for the rider in the room's lobby.
    /// </summary>
    public BikeFade bikeForMenuTemplate;

    public event Action OnWillDestroy;

    private PhotonLauncher _launcher;
    private BikeEngine _mainBike;
    private BikeEngine _raceBike;
    private GameObject _bikeForMenuHolder;
    private BikeFade _bikeForMenu;
    private string _appliedSkin;
    private PlayerData _data;

    /// <summary>
    /// The Photon player of a player, null for a bot.
    /// </summary>
    public Player PhotonPlayer
    {
        get { return bot || _launcher == null ? null : _launcher.GetPlayerByID(playerId); }
    }

    /// <summary>
    /// The id the rider's points are kept under: the player's id property, the name of a bot.
    /// </summary>
    public string AuthId
    {
        get { return bot ? playerName : PhotonLauncher.GetCustomPlayerProp(playerId, PhotonLauncher.PROP_ID); }
    }

    public PlayerData data
    {
        get
        {
            if (_data == null)
            {
                _data = new PlayerData();
            }
            _data.name = playerName;
            return _data;
        }
    }

    public BikeEngine Bike
    {
        get { return owner && !bot ? _mainBike : _raceBike; }
    }

    /// <summary>
    /// The start grid slot: the place among the room's players, after them for a bot (its id).
    /// </summary>
    public int IndexInPlayerList
    {
        get
        {
            if (bot)
            {
                return playerId % PhotonNetwork.MAX_VIEW_IDS;
            }
            return _launcher != null ? _launcher.Players.IndexOf(this) : 0;
        }
    }

    /// <summary>
    /// Null until the rider has started.
    /// </summary>
    public GameObject BikeForMenuHolder
    {
        get { return _bikeForMenuHolder; }
    }

    /// <summary>
    /// The skin as a BikeSkin, null when there is none or it can't be read.
    /// </summary>
    private BikeSkin ParsedSkin
    {
        get
        {
            if (string.IsNullOrEmpty(skin))
            {
                return null;
            }
            BikeSkin result = new BikeSkin();
            try
            {
                if (skin.Contains("|"))
                {
                    result.Deserialize2(skin);
                }
                else
                {
                    result.ReadSharedLivery(skin);
                    if (result.SharedLivery == null)
                    {
                        return null;
                    }
                    JServices.Get<Livery.ILiveryService>().SetSharedLiveries(result.SharedLivery);
                }
            }
            catch (Exception e)
            {
                JLogWarning("Unreadable skin of " + playerName + ": " + e.Message);
                return null;
            }
            return result;
        }
    }

    private void Awake()
    {
        _launcher = Globals.photon;
        if (_launcher != null)
        {
            _launcher.VirtualPlayers.Add(this);
        }
    }

    public override void Start()
    {
        base.Start();
        _bikeForMenuHolder = new GameObject(name + "_MenuBike");
        if (owner && !bot)
        {
            _mainBike = Globals.MainBike;
            if (_mainBike != null)
            {
                _mainBike.photonObserver = this;
            }
        }
    }

    private void Update()
    {
        if (_raceBike == null && NeedsRaceBike())
        {
            CreateRaceBike();
        }
    }

    private bool NeedsRaceBike()
    {
        if (owner && !bot)
        {
            return false;
        }
        if (Globals.GameType != GameType.MultiPlayer || !JMonoSingleton<TrackManager>.Exists || !JMonoSingleton<TrackManager>.Instance.IsTrackLoaded)
        {
            return false;
        }
        MultiGameState gameState = JMonoSingleton<MultiGameStateController>.Instance.GameState;
        return gameState == MultiGameState.StartLine || gameState == MultiGameState.Race;
    }

    private void CreateRaceBike()
    {
        BikeEngine.BikeType type = bot && owner ? BikeEngine.BikeType.AI : BikeEngine.BikeType.Multi;
        Vector3 position = bot && owner ? startPosition : state.position;
        Quaternion rotation = bot && owner ? startRotation : state.rotation;
        Opponent opponent = JMonoSingleton<OpponentManager>.Instance.AddRaceOpponent(playerName, ParsedSkin, null, position, rotation, type);
        _raceBike = opponent.bike;
        if (_raceBike != null)
        {
            _raceBike.photonObserver = this;
        }
        _appliedSkin = skin;
    }

    /// <summary>
    /// Shows the rider's bike model under BikeForMenuHolder.
    /// </summary>
    public void CreateBikeForMenu()
    {
        if (_bikeForMenuHolder == null || bikeForMenuTemplate == null)
        {
            return;
        }
        if (_bikeForMenu == null)
        {
            _bikeForMenu = Instantiate(bikeForMenuTemplate, _bikeForMenuHolder.transform);
            _bikeForMenu.transform.localPosition = Vector3.zero;
            _bikeForMenu.transform.localRotation = Quaternion.identity;
            _bikeForMenu.gameObject.SetActive(true);
        }
        GenerateSkin(_bikeForMenu);
    }

    /// <summary>
    /// Takes a player's published skin and rebuilds its bikes when it changed, or always with
    /// force (e.g. when the neon setting changed).
    /// </summary>
    public void RefreshSkin(bool force = false)
    {
        if (!bot)
        {
            string published = PhotonLauncher.GetCustomPlayerProp(playerId, PhotonLauncher.PROP_SKIN);
            if (published != null)
            {
                skin = published;
            }
        }
        if (!force && skin == _appliedSkin)
        {
            return;
        }
        if (_bikeForMenu != null)
        {
            GenerateSkin(_bikeForMenu);
        }
        if (_raceBike != null)
        {
            GenerateSkin(_raceBike.GetComponent<BikeFade>());
        }
        _appliedSkin = skin;
    }

    private void GenerateSkin(BikeFade fade)
    {
        if (fade == null)
        {
            return;
        }
        BikeSkin bikeSkin = ParsedSkin;
        if (bikeSkin == null)
        {
            bikeSkin = new BikeSkin();
            bikeSkin.Randomize();
        }
        fade.Generate(bikeSkin);
        _appliedSkin = skin;
    }

    /// <summary>
    /// The owner writes the state of the bike it rides, the others read it.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            if (Bike != null)
            {
                Bike.Predict();
            }
            // The local player's head and hands, for the avatars of the room's lobby.
            if (!bot && JServices.Exists<IIKTracker>())
            {
                JServices.Get<IIKTracker>().Fill(state);
            }
            state.Send(stream);
        }
        else
        {
            state.Receive(stream, info.SentServerTimestamp);
        }
    }

    private void OnDestroy()
    {
        OnWillDestroy?.Invoke();
        if (_launcher != null)
        {
            _launcher.VirtualPlayers.Remove(this);
        }
        if (_mainBike != null && _mainBike.photonObserver == this)
        {
            _mainBike.photonObserver = null;
        }
        // A networked bike can't ride without its rider: it is hidden until the race is cleared.
        if (_raceBike != null)
        {
            _raceBike.ShowModel(false);
            _raceBike.gameObject.SetActive(false);
        }
        if (_bikeForMenuHolder != null)
        {
            Destroy(_bikeForMenuHolder);
        }
    }
}
