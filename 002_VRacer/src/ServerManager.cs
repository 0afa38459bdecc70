using System;
using System.Collections;
using Meltetor;
using Meltetor.UI.Interface;
using UnityEngine;
using VRacer.DataModel;
using VRacer.Server;

/// <summary>
/// Signs the player in at start and loads the profile: picks the profile manager for the build's
/// server type, waits for the internet check and the platform's entitlement, loads the profile
/// (from the cloud, or from the local copy when offline), makes it Globals.Profile, connects the
/// node server and raises OnProfileLoaded. Without entitlement the game never gets a profile.
/// </summary>
public class ServerManager : JMonoSingleton<ServerManager>
{
    /// <summary>
    /// Ordered from least to most connected: OnlineOnlyController hides at or below a state.
    /// </summary>
    public enum OnlineState
    {
        Offline,
        Connecting,
        Online
    }

    [Tooltip("Seconds to wait for the internet check before going on as offline.")]
    public float internetCheckTimeout = 10f;

    [Tooltip("Seconds without the platform's entitlement before the player is told about it.")]
    public float entitlementWarningDelay = 30f;

    [Tooltip("Turns on the profile manager's log.")]
    public bool logProfileManager;

    [Header("Debug")]
    [SerializeField] private InternetState _internetState = InternetState.None;
    [SerializeField] private OnlineState _connectionState = OnlineState.Offline;
    [SerializeField] private bool _profileLoaded;

    private IProfileManager _profileManager;
    private INodeServer _nodeServer;
    private bool _entitled;
    private bool _entitling;

    /// <summary>
    /// Raised on the main thread once Globals.Profile holds the loaded profile.
    /// </summary>
    public event Action<UserProfile> OnProfileLoaded;

    /// <summary>
    /// True until the internet check reports Ready; cloud saves and analytics are skipped while
    /// true. The live state is read from ICheckUnityServices when it has one.
    /// </summary>
    public bool NoInternet
    {
        get { return InternetStatus != InternetState.Ready; }
    }

    /// <summary>
    /// Online once the node server has accepted the player while the internet is up.
    /// </summary>
    public OnlineState ConnectionState
    {
        get
        {
            if (_connectionState == OnlineState.Online && NoInternet)
            {
                return OnlineState.Offline;
            }
            return _connectionState;
        }
    }

    private InternetState InternetStatus
    {
        get
        {
            if (JServices.Exists<ICheckUnityServices>())
            {
                InternetState state = JServices.Get<ICheckUnityServices>().State;
                if (state != InternetState.None)
                {
                    _internetState = state;
                }
            }
            return _internetState;
        }
    }

    private IEnumerator Start()
    {
        // Two frames let the Start methods of this scene and of the additive scenes loaded at
        // boot subscribe to OnProfileLoaded before it can be raised.
        yield return null;
        yield return null;

        yield return Login(profile =>
        {
            Globals.Profile = profile;
            _profileLoaded = true;
            if (profile.saveDate == 0)
            {
                // A new player's profile, never saved: it is stored at once, so the next session
                // finds it.
                profile.Save(true);
            }
            ConnectNodeServer(profile);
            JLog("Profile loaded: " + profile.name + (NoInternet ? " (offline)" : ""));
            OnProfileLoaded?.Invoke(profile);
        });
    }

    /// <summary>
    /// Runs the login sequence again and hands the loaded profile to callback; Globals.Profile and
    /// OnProfileLoaded are left alone. The platform's sign-in is done once a session, so after the
    /// first login only the profile is loaded again.
    /// </summary>
    public void TestLoginSequence(Action<UserProfile> callback)
    {
        StartCoroutine(Login(callback));
    }

    /// <summary>
    /// Saves through the platform's profile manager; returns where it went, or null when nothing
    /// was saved (no profile manager yet, or an arcade build).
    /// </summary>
    public string SaveToScreenshotLibrary(Texture2D tex)
    {
        if (_profileManager == null)
        {
            JLogError("No profile manager to save the screenshot");
            return null;
        }
        return _profileManager.SaveScreenshotToLibrary(tex);
    }

    private IEnumerator Login(Action<UserProfile> onLoaded)
    {
        if (_profileManager == null)
        {
            _profileManager = CreateProfileManager();
            if (_profileManager == null)
            {
                yield break;
            }
            _profileManager.SetLog(logProfileManager);
        }

        if (_entitling)
        {
            // Another login is signing in: this one waits for it.
            while (!_entitled)
            {
                yield return null;
            }
        }
        else if (!_entitled)
        {
            _entitling = true;
            _profileManager.PreInit();

            yield return WaitForInternetCheck();

            yield return WaitForEntitlement();
            _entitled = true;
            _entitling = false;
        }

        UserProfile loaded = null;
        bool done = false;
        UserProfile.LoadFromCloud(_profileManager, profile =>
        {
            loaded = profile;
            done = true;
        });
        while (!done)
        {
            yield return null;
        }

        if (loaded == null)
        {
            // Offline with no local copy yet: a fresh profile, as the cloud path makes one.
            loaded = new UserProfile { version = 1 };
            loaded.SetName(_profileManager.NickName);
        }
        if (loaded.saveDate == 0 && JServices.Exists<ISavePointManager>() && JServices.Get<ISavePointManager>().HasSavePoint)
        {
            // A profile never saved, while save points remain: its local and cloud copies were lost,
            // and the player may restore a save point, which is stored at once in its place.
            UserProfile restored = null;
            bool answered = false;
            JServices.Get<ISavePointManager>().NotifyClearProfile(profile =>
            {
                restored = profile;
                answered = true;
            });
            while (!answered)
            {
                yield return null;
            }
            if (restored != null)
            {
                restored.SetName(_profileManager.NickName);
                restored.Save(true);
                loaded = restored;
            }
        }
        if (string.IsNullOrEmpty(loaded.language))
        {
            loaded.language = _profileManager.GetUILanguage();
        }

        onLoaded?.Invoke(loaded);
    }

    /// <summary>
    /// The local server type signs in with the local profile and QuestPC with the Oculus PC one.
    /// No other server type has a profile manager in this build, so none is made for it and the
    /// game does not get a profile.
    /// </summary>
    private IProfileManager CreateProfileManager()
    {
        if (!Globals.Exists || Globals.Settings == null || Globals.Settings.target == null)
        {
            JLogError("No build settings: the server type is unknown");
            return null;
        }

        ServerType type = Globals.ServerType;
        switch (type)
        {
            case ServerType.Local:
                return new LocalProfileManager();

            case ServerType.QuestPC:
                return new QuestPCProfileMAnager();

            default:
                JLogError("No profile manager for server type " + type);
                return null;
        }
    }

    private IEnumerator WaitForInternetCheck()
    {
        float start = Time.realtimeSinceStartup;
        while (InternetStatus == InternetState.None)
        {
            if (Time.realtimeSinceStartup - start > internetCheckTimeout)
            {
                JLogWarning("No answer from the internet check, going on offline");
                _internetState = InternetState.NoInternet;
                yield break;
            }
            yield return null;
        }
    }

    private IEnumerator WaitForEntitlement()
    {
        bool entitled = false;
        _profileManager.Init(() => entitled = true);

        float start = Time.realtimeSinceStartup;
        bool warned = false;
        while (!entitled)
        {
            if (!warned && Time.realtimeSinceStartup - start > entitlementWarningDelay)
            {
                warned = true;
                string message = _profileManager.EntitlementWarningMessage;
                JLogError(message);
                if (LobbyManager.Exists)
                {
                    LobbyManager.Instance.DisplayPopup(new PopupContext(string.Empty, message, PopupContext.Mode.OK, true) { skipLocalization = true });
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Offline, or on the local server type, the dummy node server stands in when the scene has
    /// none.
    /// </summary>
    private void ConnectNodeServer(UserProfile profile)
    {
        if (!JServices.Exists<INodeServer>() && (Globals.ServerType == ServerType.Local || NoInternet))
        {
            gameObject.AddComponent<DummyNodeServerManager>();
        }
        if (!JServices.Exists<INodeServer>())
        {
            JLogWarning("No node server");
            _connectionState = OnlineState.Offline;
            return;
        }

        INodeServer server = JServices.Get<INodeServer>();
        if (server != _nodeServer)
        {
            UnhookNodeServer();
            _nodeServer = server;
            _nodeServer.OnConnected += OnNodeServerConnected;
            _nodeServer.OnConnectionFailed += OnNodeServerConnectionFailed;
        }

        _connectionState = OnlineState.Connecting;
        _nodeServer.TryConnect(_profileManager.GameSparksUserId, profile.name);
    }

    private void OnNodeServerConnected()
    {
        _connectionState = OnlineState.Online;
        // The player's entries (local leaderboards, authored tracks) carry the signed-in id.
        Globals.Profile.userId = _nodeServer.UserId;
        JLog("Node server connected as " + _nodeServer.UserId);
    }

    private void OnNodeServerConnectionFailed()
    {
        _connectionState = OnlineState.Offline;
        JLogWarning("Node server connection failed");
    }

    private void UnhookNodeServer()
    {
        if (_nodeServer != null)
        {
            _nodeServer.OnConnected -= OnNodeServerConnected;
            _nodeServer.OnConnectionFailed -= OnNodeServerConnectionFailed;
            _nodeServer = null;
        }
    }

    private void OnDestroy()
    {
        UnhookNodeServer();
    }
}
