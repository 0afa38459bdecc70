/*
 * Finds new unlocks by comparing snapshots. MarkUnlocked records the modes, by their index in the
 * progression list, and the track ids that are unlocked now. A later CheckNewlyUnlocked recomputes
 * both and queues anything missing from the snapshot, and career rewards are queued directly.
 * GetNextUnlocked hands them out one at a time and logs each to analytics. Start must fill _modes
 * and MarkUnlocked must run before CheckNewlyUnlocked, since the mode list and the track snapshot
 * are read without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRacer.DataModel;

public class UnlockManager : JMonoSingleton<UnlockManager>
{
    public bool unlockAllInEditor = false;

    bool _unlockAll = false;

    public bool UnlockAll 
    {
        // The inspector flag counts only when running in the editor.
        get => _unlockAll || (unlockAllInEditor && UnityEngine.Application.isEditor);
    }

    public bool UnlockEveryTrack 
    { 
        get; set; 
    }

    public bool UnlockEveryMode
    {
        get; set;
    }

    /// <summary>
    /// First in, first out, so unlocks come out in the order they were found.
    /// </summary>
    private Queue<Unlocked> _newlyUnlocked = new Queue<Unlocked>();

    private List<int> _previouslyUnlockedModes = new List<int>();
    private List<UnlockedMode> _modes;
    private List<int> _previouslyUnlockedTracks;

    [UnityEngine.ContextMenu("Debug Unlocks")]
    public void DebugUnlocks ()
    {
        string debugString = "RANKING: ";
        for (int i = 1; i < 50; ++i)
        {
            debugString += Ranking.GetXPForRank(i);
            if (i % 10 == 0)
            {
                debugString += " (rank=" + i + ") ";
            }
            else
            {
                debugString += "-";
            }
        }
        
        UnityEngine.Debug.Log(debugString);

        UnityEngine.Debug.Log("UNLOCK MODES");

        // Sorting reorders the shared progression list in place, so mode indices recorded earlier
        // in _previouslyUnlockedModes then point at different modes.
        _modes.Sort((x, y) => { return x.rank.CompareTo(y.rank); });

        foreach (var mode in _modes)
        {
            UnityEngine.Debug.Log(mode.def.label + " rank=" + mode.rank + " XP=" + Ranking.GetXPForRank(mode.rank));
        }

        DebugXP(4, 0);
        DebugXP(3, 0);
        DebugXP(2, 0);
        DebugXP(1, 0);
        DebugXP(1, 1);
        DebugXP(1, 2);
        DebugXP(1, 3);

        DebugCredits(4, 0);
        DebugCredits(2, 0);
        DebugCredits(1, 1);
        DebugCredits(1, 3);

    }

    private void DebugXP (int rank, int difficulty)
    {
        UnityEngine.Debug.Log("100 races credits (rank=" + rank + ", diff=" + difficulty + ") : " + Globals.Settings.ProgressionToUse.GetXP(rank, difficulty));
    }

    private void DebugCredits (int rank, int difficulty)
    {
        string debugString = "NB of races (rank=" + rank + ", diff=" + difficulty + ") : ";
        for (int i = 1; i < 50; ++i)
        {
            int XP = Ranking.GetXPForRank(i);
            // Integer division plus one, for example 1000 XP at 300 credits per race gives 4
            // races.
            int nbOfRace = (1 + (XP / Globals.Settings.ProgressionToUse.GetCredits(rank, difficulty)));
            debugString += nbOfRace + "-";
        }
        UnityEngine.Debug.Log(debugString);
    }

    public Unlocked GetNextUnlocked()
    {
        if (_newlyUnlocked.Count > 0)
        {
            Unlocked unlocked = _newlyUnlocked.Dequeue();
            AnalyticsManager.Instance.LogUnlock(unlocked);

            return unlocked;
        }
        
        return null;
    }

    void Start()
    {
        _modes = Globals.Settings.ProgressionToUse.modes;
    }

    public void Clear()
    {
        // Only the queue and the mode snapshot are reset; the track snapshot is kept.
        _newlyUnlocked = new System.Collections.Generic.Queue<Unlocked>();
        _previouslyUnlockedModes = new System.Collections.Generic.List<int>();
    }

    public void MarkUnlocked()
    {
        MarkUnlockedModes();
        
        MarkUnlockedTracks();
    }

    public void CheckNewlyUnlocked()
    {
        CheckNewUnlockedModes();
        
        CheckNewUnlockedTracks();
    }

    public void UnlockFromCareerMode(Unlocked.Type type, int[] data)
    {
        Unlocked unlock = new Unlocked();

        unlock.type = type;
        unlock.data = data;

        _newlyUnlocked.Enqueue(unlock);
    }

    #region Modes

    /// <summary>
    /// Returns 0 when the list is missing, every mode is unlocked, or no mode matches the state.
    /// </summary>
    public int GetModeUnlockRank(string state)
    {
        if (_modes == null || UnlockEveryMode)
            return 0;
            
        foreach (var mode in _modes)
        {
            if (mode.def.state == state)
                return mode.rank;
        }
        return 0;
    }

    public void MarkUnlockedModes()
    {
        // Mark all modes unlocked so far
        _previouslyUnlockedModes.Clear();
        for (int i = 0; i < _modes.Count; ++i)
        {
            // With UnlockEveryMode set, every index is recorded, so the next check reports no
            // modes.
            if (_modes[i].rank <= Ranking.GetPlayerRank() || UnlockEveryMode)
                _previouslyUnlockedModes.Add(i);
            
        }
    }

    public void CheckNewUnlockedModes()
    {
        for (int i = 0; i < _modes.Count; ++i)
        {
            // Ignores UnlockEveryMode and uses rank alone, so only modes that reached their rank
            // since the snapshot are queued.
            if (_modes[i].rank <= Ranking.GetPlayerRank() && !_previouslyUnlockedModes.Contains(i))
            {
                _newlyUnlocked.Enqueue(_modes[i]);
            }
                
        }
    }


    #endregion


    #region Tracks

    /// <summary>
    /// Any one condition is enough: every track unlocked, multiplayer, a best quick-race rank of 3
    /// or better, or at least 5 quick races on the track.
    /// </summary>
    bool PreviousRaceHasQuickRaceMedal(int trackId)
    {
        return UnlockEveryTrack
               || Globals.GameType == GameType.MultiPlayer
               || Globals.Profile.Stats.BestRankQuickRace(trackId) <= 3
               || (Globals.Profile.Stats.RaceCount(new RaceEntryFilter(trackId, GameType.QuickRace)) >= 5); // don't make a new track unlockable until player finished first 5 races on track in quick mode
    }

    bool IsTrackUnlockedByCareer(int trackId)
    {
        foreach (var career in Globals.Settings.CareerToUse)
        {
            if (career.UnlockedByCareer(trackId))
                return true;
        }
        return false;
    }

    public List<int> UnlockedTracks()
    {
        var result = new List<int>();

        // The list depends on the planet currently selected in the UI, so the snapshot and the
        // later check must see the same selection to be compared.
        var tracksOnCategory = Globals.TrackDescData.GetTracksPerCategory(
            JMonoSingleton<VRacer.UI.View.UICoreController>.Instance.selectedPlanet.Value as string);
        if (tracksOnCategory.Count == 0)
            return result;
            
        // We can always play the first track
        result.Add(int.Parse(tracksOnCategory[0].id));

        for (int i = 1; i < tracksOnCategory.Count; ++i)
        {
            // Only the previous track's stats are checked, not whether that track was itself
            // unlocked. For example, with tracks A, B and C, C unlocks once B has a medal, even if
            // B is still locked.
            if (PreviousRaceHasQuickRaceMedal(int.Parse(tracksOnCategory[i - 1].id)) || IsTrackUnlockedByCareer(int.Parse(tracksOnCategory[i].id)))
            {
                result.Add(int.Parse(tracksOnCategory[i].id));
            }
        }

        return result;
    }

    public void MarkUnlockedTracks()
    {
        _previouslyUnlockedTracks = UnlockedTracks();
    }

    public void CheckNewUnlockedTracks()
    {
        var newlyUnlockedTrackIds = UnlockedTracks();

        base.JLog("Checking new unlocked tracks, count=" + newlyUnlockedTrackIds.Count);

        foreach (var id in newlyUnlockedTrackIds)
        {
            // Tracks that are no longer unlocked are not reported; only ids that are new since the
            // snapshot are queued.
            if (!_previouslyUnlockedTracks.Contains(id))
            {
                base.JLog("unlocked: "+id);
                Unlocked unlocked = new Unlocked();
                unlocked.type = Unlocked.Type.Track;
                unlocked.data = new int[] { id };

                _newlyUnlocked.Enqueue(unlocked);
            }
        }
    }

    [UnityEngine.ContextMenu("DebugUnlockedTracks")]
    void DebugUnlockedTracks()
    {
        foreach (var id in UnlockedTracks())
        {
            UnityEngine.Debug.Log(id);
        }
    }
    #endregion

}
