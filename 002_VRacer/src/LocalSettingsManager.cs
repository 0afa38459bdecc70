using UnityEngine;

/// <summary>
/// Owns the player's local settings: they are read from PlayerPrefs on first use and written back
/// when the game quits (and whenever a caller saves them).
/// </summary>
public class LocalSettingsManager : JMonoSingleton<LocalSettingsManager>
{
    private LocalSettings _settings;

    public LocalSettings Settings
    {
        get
        {
            if (_settings == null)
            {
                _settings = new LocalSettings();
                _settings.Load();
            }
            return _settings;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Loaded here at the latest, before anything binds to the settings.
        LocalSettings settings = Settings;
    }

    private void OnApplicationQuit()
    {
        if (_settings != null)
        {
            _settings.Save();
        }
    }
}
