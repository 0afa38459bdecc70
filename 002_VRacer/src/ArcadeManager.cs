/*
 * Tracks whether the game runs in arcade mode. The flag is read from build settings on Awake or
 * switched on by ForceArcadeMode. While it is set, every track is unlocked and each modified
 * profile gets fixed credit and XP amounts.
 */
using UnityEngine;
using VRacer.DataModel;

public class ArcadeManager : JMonoSingleton<ArcadeManager>
{
    bool _isArcade;
    public bool IsArcade { get {  return _isArcade; } }

    protected override void Awake()
    {
        base.Awake();

        _isArcade = Globals.Settings.arcade;
    }

    public void ForceArcadeMode()
    {
        Debug.Log("Switching to ARCADE mode");
        _isArcade = true;
        JMonoSingleton<UnlockManager>.Instance.UnlockEveryTrack = true;
    }

    void Start()
    {
        if (IsArcade)
        {
            JMonoSingleton<UnlockManager>.Instance.UnlockEveryTrack = true;
        }
    }

    public void ModifyProfile(UserProfile profile)
    {
        if (IsArcade)
        {
            profile.raceHistory.credits = 50000;
            profile.raceHistory.xp = 5000;
        }
    }
}
