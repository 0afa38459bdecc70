/*
 * Sets up a test race for replay animatics. The coroutine prepares the main camera, optionally
 * loads the track scene additively, deactivates other cameras, initializes the track and pickups,
 * spawns aiCount AI opponents on the start grid and renames the player. It then waits while
 * autoStart is false. Finally it applies gear settings and starts the race state, opponents and
 * lap timer, enabling OpponentManager one frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRacer.DataModel;

public class ReplayAnimaticsManager : MonoBehaviour
{
    public GameMode gameMode;
    public GearSettingsData gearSettings;

    public bool loadTrack = true;
    public TrackDesc track;
    public bool turbo = true;
    public bool weapons = true;
    public bool autoStart = true;
    public int aiCount = 3;
    public bool useFollowCamera = true;

    public bool removePilotNames = false;
    IEnumerator Start()
    {
        Camera _c = Globals.Camera;
        SetupCamera();
        Globals.GameMode = gameMode;

        if (loadTrack)
        {
            yield return SceneManager.LoadSceneAsync(track.Scene, LoadSceneMode.Additive);
        }

        yield return Globals.waitForEndOfFrame;
        // Runs after the track scene loads so its cameras are found too; every camera except the
        // main one has its GameObject deactivated.
        Camera[] cams = FindObjectsOfType<Camera>();
        foreach (Camera c in cams)
        {
            c.gameObject.SetActive(c == _c);
        }

        Globals.Track.Init();
        Globals.Track.RefreshPickups(true, turbo, weapons);
        OpponentManager.Instance.RaceOpponents.Clear();

        for (int i = 0; i < aiCount; i++)
        {
            // Opponent i is named ai_i and placed at grid slot i, so aiCount 3 gives ai_0 to ai_2
            // at slots 0 to 2.
            OpponentManager.Instance.AddRaceOpponent("ai_" + i, null, null, Globals.Track.GetStartGridPosition(i),
                Globals.Track.startPosition.rotation, BikeEngine.BikeType.AI);
        }

        string pName = "Player";
        OpponentManager.Instance.Player.data.name = pName;
        OpponentManager.Instance.Player.bike.name = pName;
        OpponentManager.Instance.Player.bike.GetComponentInChildren<Text>().text = pName;
        if (removePilotNames)
        {
            PilotName[] pnames = FindObjectsOfType<PilotName>();
            foreach (PilotName p in pnames)
            {
                Destroy(p.gameObject);
            }
        }

        // Switching the public autoStart on at runtime releases this wait.
        while (!autoStart)
        {
            yield return Globals.waitForEndOfFrame;
        }

        yield return Globals.waitForEndOfFrame;

        Globals.Track.BuildSpeedFromGearSettings(gearSettings);
        foreach (Opponent op in OpponentManager.Instance.RaceOpponents)
        {
            op.bike.Gears.gearSettings = gearSettings;
        }

        BikeEngine.globalState = BikeEngine.State.Race;
        OpponentManager.Instance.StartRaceOpponents();
        TimeManager.Instance.StartLapTimer();
        Globals.raceStarted = true;
        yield return Globals.waitForEndOfFrame;
        OpponentManager.Instance.enabled = true;
    }

    private void SetupCamera()
    {
        Camera c = Globals.Camera;
        if (useFollowCamera && c.gameObject.GetComponent<AICameraFollow>() == null)
        {
            c.gameObject.AddComponent<AICameraFollow>();
        }
    }
}
