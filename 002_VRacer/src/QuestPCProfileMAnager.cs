/*
 * Implements the profile manager for the PC headset build. PreInit reports the system headset type
 * to the VR rendering service. Init reads the nickname from captureConfig.json in the folder above
 * the data path, keeping "test" if that fails, then signs in anonymously and invokes the callback.
 * Screenshots use the same numbered-file scheme as the local manager.
 */
using System;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using Screen = UnityEngine.Device.Screen;
using static Meltetor.SecondScreenOverlay;

public class QuestPCProfileMAnager : Loggable, IProfileManager
{
    private System.Action _onSuccess;
    private System.Action _onFailed;

    private string _userName;

    public string NickName { get { return _userName; } }

    public string GameSparksUserId
    {
        get
        {
            return "questPc";
        }
    }

    public string ConnectionLog()
    {
        return null;
    }

    public string GetUILanguage()
    {
        return "en";
    }

    public string EntitlementWarningMessage
    {
        get
        {
            return "This game requires OCULUS HOME. Please check that OCULUS HOME is running properly and restart.";
        }
    }

    public void PreInit()
    {
        JServices.Get<Meltetor.VR.IVRRendering>().Headset = OVRManager.systemHeadsetType.ToString();
    }

    public void Init(System.Action onSuccess)
    {
        _userName = "test";
        // The callback is stored here, but sign-in is handed the parameter directly.
        _onSuccess = onSuccess;

        // "/../" from the data path points at its parent, next to the build's data folder.
        string configPath = Application.dataPath + "/../captureConfig.json";
        if (File.Exists(configPath))
        {
            try
            {
                Config config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(configPath));
                _userName = config.mainScreen.userName;
            }
            catch
            {
                // Any read, parse or missing-member failure, including a null mainScreen, lands
                // here and keeps the name "test".
                Debug.LogError("Unable to deserialized file:" + configPath);
            }
        }

        // Sign-in runs whether or not a config was found or parsed.
        SignIn(onSuccess);
    }

    async void SignIn(System.Action onEntitled)
    {
        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        onEntitled?.Invoke();
    }

    public string SaveScreenshotToLibrary(Texture2D t)
    {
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

    string Destination(string folder)
    {
        // Probes numbered names from 0 and returns the first that does not exist, e.g. _2 when 0
        // and 1 are present.
        string dest = folder + "/vracer_screenshot_$.png";
        int index = 0;
        while (File.Exists(dest.Replace("$", index.ToString())))
        {
            ++index;
        }
        return dest.Replace("$", index.ToString());
    }
}
