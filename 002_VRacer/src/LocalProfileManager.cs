/*
 * Implements the profile manager for local play. Init picks a nickname: a random arcade name, the
 * contents of a user text file, or a fixed test name. Outside arcade mode it then signs in
 * anonymously to Unity Services before invoking the entitlement callback; arcade mode calls the
 * callback at once. Screenshots are stored as PNGs under persistent data, using the first unused
 * numbered name.
 */
using System.IO;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;
using Screen = UnityEngine.Device.Screen;

public class LocalProfileManager : Loggable, IProfileManager
{
    public string NickName
    {
        get
        {
            return _userName;
        }
    }

    private string _userName;

    public string GameSparksUserId
    {
        get
        {
            return "local";
        }
    }

    private string Path(string name)
    {
        // Resolves "$gamedata/name.json" through AssetLocator, e.g. "settings" becomes
        // "$gamedata/settings.json" before resolution.
        return AssetLocator.ResolvePath("$gamedata/*.json".Replace("*", name), false);
    }

    private string PathToUserDefinition()
    {
        return AssetLocator.ResolvePath("$gamedata/user.txt", false);
    }

    public string GetUILanguage()
    {
        return "english";
    }

    public string EntitlementWarningMessage
    {
        get
        {
            return "Local user profile file not found.";
        }
    }

    public void PreInit()
    {
    }

    public void Init(System.Action onEntitled)
    {
        if (JMonoSingleton<ArcadeManager>.Instance.IsArcade)
        {
            // Integer Random.Range excludes the maximum, so names run from "ARCADE 1" to "ARCADE
            // 9999".
            _userName = "ARCADE " + Random.Range(1, 10000);
            onEntitled();
        }
        else
        {
            if (!File.Exists(PathToUserDefinition()))
            {
                _userName = "TestUser";
                SignIn(onEntitled);
                return;
            }

            // The file content is used as the name unchanged, including any trailing newline.
            _userName = File.ReadAllText(PathToUserDefinition());
            if (string.IsNullOrEmpty(_userName))
            {
                // An empty user file returns without signing in, so onEntitled is never invoked.
                return;
            }

            SignIn(onEntitled);
        }
    }

    /// <summary>
    /// The callback runs only after both awaits complete; if either throws, it is skipped, and
    /// async void gives the caller nothing to observe.
    /// </summary>
    async void SignIn(System.Action onEntitled)
    {
        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        onEntitled?.Invoke();
    }

    public string SaveScreenshotToLibrary(Texture2D t)
    {
        // Arcade mode returns null and writes no file.
        if (JMonoSingleton<ArcadeManager>.Instance.IsArcade) return null;

        string folder = Application.persistentDataPath + "/Screenshots";

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        folder = Destination(folder);

        File.WriteAllBytes(folder, t.EncodeToPNG());
        return folder;
    }

    /// <summary>
    /// Probes vracer_screenshot_0.png, then _1 and so on, returning the first missing name; if 0
    /// and 1 exist, _2 is used.
    /// </summary>
    string Destination(string folder)
    {
        string dest = folder + "/vracer_screenshot_$.png";
        int index = 0;
        while (File.Exists(dest.Replace("$", index.ToString())))
        {
            ++index;
        }
        return dest.Replace("$", index.ToString());
    }

    public string ConnectionLog()
    {
        return null;
    }
}
