/*
 * Provides developer tools during play. Holding D, E and B together latches a flag and raises
 * OnPressDEB. After that, pressing D in the editor opens an immediate-mode GUI panel. The panel
 * edits the shared profile's credits and XP, clears data, exports the profile as JSON and unlocks
 * content. The panel's text fields are seeded from the profile when it opens and written back only
 * on Confirm, which then saves. The class also scans the previous player log for an exception or
 * crash-report marker logged before the exit marker and posts that log as a form upload, and
 * UnlockAll fills race history with one win per configured track.
 */
using System;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;using UnityEngine.Networking;
using VRacer.DataModel;
using Debug = UnityEngine.Debug;


public class DebugManager : JMonoSingleton<DebugManager>
{
    private const string SERVER_ADRESS = "http://uploads.example/vracer/post.php";

    /// <summary>
    /// Toggled from the debug panel; this class never reads it itself.
    /// </summary>
    public bool unlockCareerEvents = false;

    /// <summary>
    /// Latches once the chord is held and is never reset here, so OnPressDEB fires at most once per
    /// instance.
    /// </summary>
    private bool _pressedDEB = false;
    /// <summary>
    /// Gates OnGUI; set by D in the editor after the chord, cleared by Confirm or Cancel.
    /// </summary>
    private bool _showPanel = false;

    /// <summary>
    /// Panel text buffers are kept as strings so partial or invalid input can be typed; they are
    /// parsed only where used.
    /// </summary>
    private string _credits;
    private string _xp;

    public bool PressedDEB { get { return _pressedDEB; } }

    public event Action OnPressDEB;

    private void Start()
    {
    }

    private void InspectPreviousPlayerLog(UserProfile profile)
    {
        string logFile = Application.persistentDataPath + "/Player-prev.log";
        if (System.IO.File.Exists(logFile))
        {
            string content = System.IO.File.ReadAllText(logFile);

            // IndexOf returns -1 when the text is missing, and the checks below use <= 0, so a
            // marker at index 0 counts as absent too.
            int safeIndex = content.IndexOf("Exiting Game");
            int hasError = content.IndexOf("NullReferenceException");
            if (hasError <= 0)
            {
                hasError = content.IndexOf("Uploading Crash Report");
            }

            if (hasError > 0)
            {
                // Uploads when no exit marker was logged or the error precedes it: error at 500
                // and exit at 900 sends, error at 950 does not.
                if (safeIndex <= 0 || hasError < safeIndex)
                {
                    Send(content, ComputeOutputPath(profile));
                }
            }
        }
    }

    /// <summary>
    /// Takes up to the first four characters of the profile name, replaced whole by "xxxx" if any
    /// is not an ASCII letter, plus a random 0–9999 suffix: "Bob7" gives
    /// "bug_report_xxxx_1234.txt", and "Al" gives "bug_report_Al_N.txt".
    /// </summary>
    private string ComputeOutputPath(UserProfile profile)
    {
        string payload = profile.name.Substring(0, Mathf.Min(4, profile.name.Length));
        for (int i = 0; i < payload.Length; ++i)
        {
            char x = payload[i];
            if ((x < 'A' || x > 'Z') && (x < 'a' || x > 'z'))
            {
                payload = "xxxx";
                break;
            }
        }

        return "bug_report_*_$.txt".Replace("*", payload).Replace("$", UnityEngine.Random.Range(0, 10000).ToString());
    }

    private void Send(string content, string fileName)
    {
        byte[] out_content = Encoding.UTF8.GetBytes(content);

        WWWForm upload_form = new WWWForm();
        upload_form.AddBinaryData("data", out_content, fileName, "application/octet-stream");
        UnityWebRequest www = UnityWebRequest.Post(SERVER_ADRESS, upload_form);
        // The returned operation is neither awaited nor inspected; the upload proceeds
        // asynchronously after Send returns.
        var operation = www.SendWebRequest();
    }

    void Update()
    {
        // The chord is checked only until it latches, and GetKey needs all three keys held in the
        // same frame.
        if (!_pressedDEB && Input.GetKey(KeyCode.D) && Input.GetKey(KeyCode.E) && Input.GetKey(KeyCode.B))
        {
            _pressedDEB = true;
            if (OnPressDEB != null)
                OnPressDEB();
        }
        else if (_pressedDEB && Input.GetKeyDown(KeyCode.D) && Application.isEditor)
        {
            // The buffers are refreshed from the profile every time the panel opens, discarding
            // unconfirmed edits.
            _showPanel = true;
            _credits = Globals.Profile.raceHistory.credits.ToString();
            _xp = Globals.Profile.raceHistory.xp.ToString();
        }
    }

    void OnGUI()
    {
        if (!_showPanel)
            return;

        if (GUILayout.Button("Clear Profile"))
        {
            // Clearing is followed by a forced save and a reset of the unlock manager's state.
            Globals.Profile.Clear(false);
            Globals.Profile.Save(true);
            JMonoSingleton<UnlockManager>.Instance.Clear();
        }

        if (GUILayout.Button("Clear Career History"))
        {
            Globals.Profile.careerHistory.Clear();
        }

        unlockCareerEvents = GUILayout.Toggle(unlockCareerEvents, "Unlock career events");

        if (GUILayout.Button("Export Profile"))
        {
            System.IO.File.WriteAllText(Application.persistentDataPath + "/profile_debug.json", JsonConvert.SerializeObject(Globals.Profile, Formatting.Indented));
            // Opens Explorer on the persistent data folder, converting forward slashes to
            // backslashes for the Windows path.
            Process.Start("explorer.exe", "/select," + Application.persistentDataPath.Replace("/", "\\"));
        }

        if (GUILayout.Button("Unlock every track"))
        {
            JMonoSingleton<UnlockManager>.Instance.UnlockEveryTrack = true;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Credits:");
        _credits = GUILayout.TextField(_credits);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("XP:");
        _xp = GUILayout.TextField(_xp);
        GUILayout.EndHorizontal();

        // Previews the rank for the typed XP on every GUI pass while the text parses as an
        // integer.
        int v = 0;
        if (Int32.TryParse(_xp, out v))
        {
            int rank = 0;
            float progress = 0f;
            int nextRankXp = 0;
            Ranking.GetRank(v, out rank, out progress, out nextRankXp);
            GUILayout.Label("Corresponding rank: " + rank.ToString());
        }

        if (GUILayout.Button("Confirm"))
        {
            if (Int32.TryParse(_credits, out v))
            {
                Globals.Profile.raceHistory.credits = v;
            }

            if (Int32.TryParse(_xp, out v))
            {
                // The new XP is capped at the larger of 5000 and the current XP. Current 3000 and
                // typed 8000 gives 5000; current 12000 and typed 8000 gives 8000. Any lower value
                // is kept as typed.
                Globals.Profile.raceHistory.xp = Mathf.Min(v, Mathf.Max(5000, Globals.Profile.raceHistory.xp));
            }

            Globals.Profile.Save(false);
            _showPanel = false;
        }

        if (GUILayout.Button("Cancel"))
        {
            _showPanel = false;
        }
    }

    /// <summary>
    /// Replaces every race entry with one first-place Combat result per track (3 laps, time
    /// 120000). A non-numeric desc.id leaves track at 0, because TryParse writes the default on
    /// failure. Credits are raised to at least 100000, XP is set to 15400 and decals to 100,
    /// without saving the profile.
    /// </summary>
    public void UnlockAll()
    {
        Globals.Profile.raceHistory.entries.Clear();
        foreach(TrackDesc desc in Globals.Settings.TrackDataToUse.tracks)
        {
            RaceEntry m_entry = new RaceEntry();
            m_entry.mode = GameMode.Combat;
            m_entry.lapCount = 3;
            m_entry.engine = 0;
            m_entry.time = 120000;
            m_entry.rank = 1;
            Int32.TryParse(desc.id, out m_entry.track);
            Globals.Profile.raceHistory.entries.Add(m_entry);
        }

        Globals.Profile.raceHistory.credits = Mathf.Max(Globals.Profile.raceHistory.credits, 100000);
        Globals.Profile.raceHistory.xp = 15400;
        Globals.Profile.raceHistory.unlockedDecals = 100;
    }
}
