/*
 * Tests loading and saving the user profile through the ServerManager on the local server type.
 * The constructor builds the boot objects the login uses: a one-worker job manager, globals, the
 * arcade and an asset locator pointing at the data folder, plus a user file. Login adds the
 * ServerManager last and waits for its OnProfileLoaded. Registering the Online service makes saves
 * reach the cloud; without it the manager stays offline and uses the local copy.
 */
using System.IO;
using Meltetor;
using UnityEngine;
using VRacer.DataModel;
using Xunit;

public class ProfileTests : GameTest
{
    /// <summary>The internet check of the boot scene, answering that the services are up.</summary>
    class Online : MonoBehaviour, IService, ICheckUnityServices
    {
        public InternetState State => InternetState.Ready;
        void Awake() { RegisterService(); }
        /// <summary>
        /// Awake registers this component as the internet check, so a test only has to make the
        /// object.
        /// </summary>
        public void RegisterService() { JServices.Register<ICheckUnityServices>(this); }
    }

    string LocalCopy => Path.Combine(DataPath, "tmp.bck");

    /// <summary>The boot scene's objects that the login needs, on the local server type.</summary>
    public ProfileTests()
    {
        EngineHost.Frame(); // puts back the engine's synchronization context for the job workers
        Make<JobManager>("jobs", m => m.workerCount = 1);
        MakeGlobals(ServerType.Local);
        Make<ArcadeManager>("arcade");
        Make<AssetLocator>("locator", l => l.paths = new[] { new AssetLocator.PathFinder { name = "gamedata", exe = DataPath } });
        // The '|' in the user file becomes '_' in the profile name.
        File.WriteAllText(Path.Combine(DataPath, "user.txt"), "Rider|One");
    }

    /// <summary>
    /// Adds the ServerManager and returns the profile it loads; with expectNone, what it has after
    /// two seconds of game time (nothing).
    /// </summary>
    static UserProfile Login(out ServerManager server, bool expectNone = false, float entitlementWarningDelay = 30)
    {
        UserProfile loaded = null;
        // A timeout of 0 stops the internet check from waiting. The warning delay lets a test
        // trigger the entitlement warning quickly.
        server = Make<ServerManager>("server", s => { s.internetCheckTimeout = 0; s.entitlementWarningDelay = entitlementWarningDelay; });
        server.OnProfileLoaded += p => loaded = p;
        if (expectNone) EngineHost.RunSeconds(2);
        else Assert.True(RunUntil(() => loaded != null));
        return loaded;
    }

    /// <summary>
    /// Reads the private _shouldSave flag, which stays true while a save is pending.
    /// </summary>
    static bool Dirty(UserProfile p) => (bool)EngineHost.Get(p, "_shouldSave");

    [Fact]
    public void AProfileSavedOnlineIsLoadedBackFromTheCloudAndFromTheLocalCopy()
    {
        Make<Online>("internet");
        UserProfile loaded = Login(out ServerManager server);
        Assert.Same(loaded, Globals.Profile);
        Assert.Equal("Rider_One", loaded.name);
        Assert.Equal(1, loaded.version);
        Assert.True(RunUntil(() => !Dirty(loaded))); // whatever the login itself saves is done

        loaded.EarnCredits(12);
        loaded.Rate("track3", 4);
        loaded.SetFavorite("track3", true);
        loaded.AddToHistory(new RaceEntry { mode = GameMode.Combat, type = GameType.Career, track = 3, lapCount = 5, difficulty = 2, engine = 1, rank = 2, time = 61234, score = 80 },
            new ScoreDetails { perfectLaps = 1, hits = 2, kills = 3 });
        // After this save finishes, both the fresh login and the local copy must hold every
        // change.
        loaded.Save(true);
        Assert.True(RunUntil(() => !Dirty(loaded)));

        UserProfile again = null;
        server.TestLoginSequence(p => again = p);
        Assert.True(RunUntil(() => again != null));
        UserProfile.LocalLoad(LocalCopy, out UserProfile local);
        foreach (UserProfile p in new[] { again, local })
        {
            Assert.NotSame(loaded, p);
            Assert.Equal(12, p.raceHistory.credits);
            Assert.Equal(4, p.GetRating("track3"));
            Assert.True(p.IsFavorite("track3"));
            Assert.Equal(3, p.lastSessionAchievements.kills);
            RaceEntry e = Assert.Single(p.raceHistory.entries);
            Assert.Equal((GameMode.Combat, GameType.Career, 3, 5, 2, 1, 2, 61234, 80),
                (e.mode, e.type, e.track, e.lapCount, e.difficulty, e.engine, e.rank, e.time, e.score));
        }
        // A profile nobody has set a language on reads back as "english".
        Assert.Equal("english", again.language);
    }

    [Fact]
    public void OfflineTheLocalCopyIsLoadedAndSavesWaitForTheInternet()
    {
        UserProfile saved = new UserProfile();
        saved.EarnCredits(30);
        string data = null;
        // Encryption runs asynchronously and returns its result through the callback, so the test
        // waits for it.
        saved.Encrypted(d => data = d);
        Assert.True(RunUntil(() => data != null));
        File.WriteAllText(LocalCopy, data);

        UserProfile loaded = Login(out ServerManager server);
        Assert.Equal("Rider_One", loaded.name);
        Assert.Equal(30, loaded.raceHistory.credits);
        // No Online service is registered, so the manager is offline and loads the local copy.
        Assert.Equal(ServerManager.OnlineState.Offline, server.ConnectionState);

        loaded.EarnCredits(5);
        loaded.Save(true);
        EngineHost.RunFrames(10);
        // An offline save stays pending and leaves the local copy byte for byte as it was.
        Assert.True(Dirty(loaded));
        Assert.Equal(data, File.ReadAllText(LocalCopy));
    }

    [Fact]
    public void AnUnreadableLocalCopyGivesAFreshProfileOffline()
    {
        File.WriteAllText(LocalCopy, "not a profile");

        UserProfile loaded = Login(out _);
        Assert.Equal(0, loaded.raceHistory.credits);
        // Unreadable text decrypts to null, and so does a local load of it; the login falls back
        // to a new profile.
        Assert.Null(UserProfile.Decrypted("not a profile"));
        UserProfile.LocalLoad(LocalCopy, out UserProfile local);
        Assert.Null(local);
    }

    [Fact]
    public void RatingsFavoritesHistoryAndPurchasesFollowTheirRules()
    {
        UserProfile p = new UserProfile();
        // '/', '\\' and '|' are each replaced by '_'.
        p.SetName("a/b\\c|d");
        Assert.Equal("a_b_c_d", p.name);
        Assert.Equal(3, p.Rate("t", 3));
        Assert.Equal(2, p.Rate("t", 5));
        p.SetFavorite("t", true);
        p.SetFavorite("t", true);
        // Favoriting twice adds nothing extra, so a single unfavorite clears it.
        p.SetFavorite("t", false);
        Assert.False(p.IsFavorite("t"));

        // A FreeForAll race is not recorded, and its kills are not counted.
        p.AddToHistory(new RaceEntry { mode = GameMode.FreeForAll }, new ScoreDetails { kills = 4 });
        Assert.Empty(p.raceHistory.entries);
        Assert.Equal(0, p.lastSessionAchievements.kills);

        p.EarnCredits(10);
        // A cost of 11 is more than the 10 credits held, so the purchase fails and the credits
        // stay at 10.
        Assert.False(p.Purchase(new StoreItem { id = 7, cost = 11 }));
        Assert.False(p.HasBeenPurchased(7));
        Assert.Equal(10, p.CreditsDisplay);
    }

    [Fact]
    public void WithoutAUserFileTheLocalPlayerIsTestUser()
    {
        File.Delete(Path.Combine(DataPath, "user.txt"));
        Assert.Equal("TestUser", Login(out _).name);
    }

    [Fact]
    public void AnEmptyUserFileNeverSignsInAndThePlayerIsWarned()
    {
        File.WriteAllText(Path.Combine(DataPath, "user.txt"), "");
        // With a one-second warning delay, the warning appears within the two seconds Login waits.
        Assert.Null(Login(out _, true, entitlementWarningDelay: 1));
        Assert.Contains(EngineHost.Errors, e => e.Contains("Local user profile file not found."));
    }

    [Fact]
    public void AServerTypeWithoutProfileManagerGetsNoProfile()
    {
        // Steam has no profile manager here, so no profile loads and an error names the server
        // type.
        Globals.Settings.target.type = ServerType.Steam;
        Assert.Null(Login(out _, true));
        Assert.Contains(EngineHost.Errors, e => e.Contains("No profile manager for server type Steam"));
    }
}
