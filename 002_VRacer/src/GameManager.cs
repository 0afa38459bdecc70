/*
 * Coordinates game startup and race events. Awake warms shader variants, sets a global lighting
 * value and subscribes to profile loading; each loaded profile sets the language, raises
 * OnProfileReady and runs InitSequence, which waits for the main bike, builds it, initialises the
 * UI and raises OnInit. Start applies the quality level and activates delayed objects five seconds
 * later. Crossing the start line sets _waitingForRestartKey, and the finish or an abort clears it.
 */
using System.Collections;
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Serialization;
using VRacer;
using VRacer.GameLogic;

/// <summary>
/// Holds references to framework components within game context
/// </summary>
public class GameManager : JMonoSingleton<GameManager>
{
    /// <summary>
    /// Switched on only once Start has waited five seconds after its setup.
    /// </summary>
    public GameObject[] delayedEnable;
    [Tooltip("End of race VRTrigger")]
    public VRTrigger endOfRace;

    public ShaderVariantCollection[] shaderCollections;

    /// <summary>
    /// Cached lazily; while no controller exists the cache stays null and FindObjectOfType runs
    /// again on every access.
    /// </summary>
    Deprecated.UIMainController _ui;
    public Deprecated.UIMainController UI
    {
        get {
            if (_ui == null) {
                _ui = FindObjectOfType<Deprecated.UIMainController>();
            }
            return _ui;
        }
    }

    protected override void Awake () {
        System.DateTime start = System.DateTime.Now;
        int warmedUpVariants = 0;
        int totalVariants = 0;
        // Each collection's counts are added before its WarmUp call, so warmedUpVariants holds the
        // counts from before warming.
        foreach (var shaderCollection in shaderCollections)
        {
            warmedUpVariants += shaderCollection.warmedUpVariantCount;
            totalVariants += shaderCollection.variantCount;
            shaderCollection.WarmUp();
        }
        // Haptics for both hands are chosen only when a haptics instance exists and the target
        // server type matches.
        if (Meltetor.VR.Haptics.Exists && Globals.ServerType == ServerType.Quest) {
            Haptics.Instance.type = Haptics.Type.LeftAndRight;
        }

        Shader.SetGlobalFloat("_globalLumIntensity", 9f);
        
        base.Awake();
        // Everything that needs the profile starts here: language, the UI-visible reset,
        // OnProfileReady, then InitSequence.
        JMonoSingleton<ServerManager>.Instance.OnProfileLoaded += profile => {
            if (LocalizationManager.Exists) {
                LocalizationManager.Instance.SetDefaultLanguage(profile.language);
            }
            if (UI) {
                // Each time the UI becomes visible, the main bike goes back to the world origin
                // with no rotation.
                UI.onUiVisible += () => {
                    Globals.MainBike.transform.position = Vector3.zero;
                    Globals.MainBike.transform.rotation = Quaternion.identity;
                };
            }
            OnProfileReady?.Invoke(profile);
            StartCoroutine(InitSequence());
        };
    }

    IEnumerator Start()
    {
        // Level names are lower-cased before comparison; with no match the level stays unchanged,
        // and if several match the last one wins.
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            if (QualitySettings.names[i].ToLower() == Globals.Settings.target.defaultQuality)
            {
                QualitySettings.SetQualityLevel(i);
            }
        }

        VRViewRotateWithControllers.captureVersionOnQuestPC = Globals.Settings.target.type == ServerType.QuestPC;

        // Init a few things in the correct order
        if (Application.isEditor)
        {
            // Editor only: the right index trigger can end the race for debugging.
            EnableSimulateEndOfRaceForDebug();
        }
        LocalSettingsManager.Instance.Settings.Init(VRMeltetorHelper.Instance.IsVREnabled);

        // Wait a few sec
        yield return new WaitForSeconds(5);

        foreach(GameObject go in delayedEnable)
        {
            go.SetActive(true);
        }
    }

    bool _enableKeyboardDebug = false;

    void EnableSimulateEndOfRaceForDebug()
    {
        // Guard so repeated calls never subscribe the trigger handler twice.
        if (_enableKeyboardDebug) return;
        _enableKeyboardDebug = true;
        // The press is only acted on in the "ui" machine's "none" state, and it flags a debug end
        // before simulating the finish.
        VRInput.GetTrigger(VRInput.Button.RIndexTrigger).OnPress += () =>
        {
            if (JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentStateId == "none")
            {
                EndOfRaceState.debugEndRace = true;
                SimulateEndOfRace();
            }
        };
    }

    void Update()
    {
        // Set on every frame, so tweens created at any later point default to ignoring
        // Time.timeScale.
        DOTween.defaultTimeScaleIndependent = true;
    }

    private void OnDestroy()
    {
        // Undoes the lighting value set in Awake when this object is destroyed.
        Shader.SetGlobalFloat("_globalLumIntensity", 0f);
    }

    bool _waitingForRestartKey = false;

    IEnumerator InitSequence () 
    {
        yield return new WaitForEndOfFrame();

        // Init countryCode with default value
        Globals.Profile.countryCode = "US";

        // The lookup runs alongside and doesn't block; until it succeeds, or if it fails, the
        // country code stays "US".
        StartCoroutine(GetCountryCodeViaIP());

        while (Globals.MainBike == null) yield return new WaitForEndOfFrame();

        // Reached only after Globals.MainBike finds a BikeEngine, polled once per frame above.
        Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();

        if (UI) {
            UI.Init();
        }

        OnInit?.Invoke();
    }

    public IEnumerator GetCountryCodeViaIP () 
    {
        string url = "https://www.studio.example/vracer/country.php";

        WWW www = new WWW (url);
        float t1 = Time.time;
        yield return www;

        // On error the message is only logged; otherwise the trimmed response body becomes the
        // country code, with no check of its content.
        if (www.error != null) {
            Debug.Log(www.error);
        } else {
            Globals.Profile.countryCode = www.text.Trim();
        }
    }

    public event System.Action<VRacer.DataModel.UserProfile> OnProfileReady;
    public event System.Action OnInit;
    public event System.Action OnPlayerCrossStartLine;
    public event System.Action OnPlayerStopRacing;

    /// <summary>
    /// Multiplayer aborts return to the join state. Elsewhere, opponents are told only if the start
    /// line was crossed and the finish wasn't, and the flag is cleared so a second abort does
    /// nothing.
    /// </summary>
    public void AbortRace()
    {
        JServices.Get<IMusicManager>().FadeSFX(false);
        if (Globals.GameType == GameType.MultiPlayer)
        {
            JMonoSingleton<OldStateManager>.Instance.PushState("join");
        }
        else
        {
            if (_waitingForRestartKey)
            {
                _waitingForRestartKey = false;
                foreach (Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
                {
                    opponent.EndOfRace(Opponent.EndOfRaceMode.AbortInRace);
                }
            }
        }
    }

    public void NotifyOnPlayerCrossStartLine ()
    {
        if (OnPlayerCrossStartLine != null) {
            OnPlayerCrossStartLine();
        }
        // Set after the listeners run, so a handler calling AbortRace during this event still sees
        // the flag false.
        _waitingForRestartKey = true;
    }

    [ContextMenu("NotifyOnPlayerCrossEndLine")]
    public void NotifyOnPlayerCrossEndLine ()
    {
        // Marks the race valid and clears the abort flag before pushing the end-of-race state on
        // the "game" machine.
        Globals.GameContext.raceValid = true;
        _waitingForRestartKey = false;
        JMonoSingleton<StateManager>.Instance.GetStateMachine("game").PushState("endofrace");
    }

    [ContextMenu("NotifyOnPlayerStopRacing")]
    public void NotifyOnPlayerStopRacing ()
    {
        if (OnPlayerStopRacing != null) {
            OnPlayerStopRacing();
        }
    }

    [ContextMenu("SimulateEndOfRace")]
    void SimulateEndOfRace ()
    {
        // The player's progress ends first, then every other race opponent finishes as if crossing
        // the line; the player's own opponent entry is skipped.
        Globals.MainBike.progress.SimulateEndOfRace();
        foreach (Opponent opponent in JMonoSingleton<OpponentManager>.Instance.RaceOpponents)
        {
            if (opponent != JMonoSingleton<OpponentManager>.Instance.Player) {
                opponent.EndOfRace(Opponent.EndOfRaceMode.CrossFinishLine);
            }
        }
    }
}
