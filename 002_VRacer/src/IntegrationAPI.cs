/*
 * Static hooks for an embedding integration: escape handling, camera pitch, hiding the cursor and
 * controllers, and redirecting the game data path.
 */
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.XR;

public static class IntegrationAPI
{
    public static void SetExternalInput(IExternalHardwareInput input) => InputController.Instance.OverrideController(input);
    /// <summary>
    /// Escape depends on context. Outside the "none" UI state it quits. With pause enabled it
    /// aborts a paused game or pauses a running one. With UI visible it clicks the object named
    /// "Back", or quits if none exists. Otherwise it ends the race for every opponent.
    /// </summary>
    public static void TryEscape()
    {
        // Compared lower-cased, so "None" also counts as no UI state.
        var state = StateManager.Instance.GetStateMachine("ui").CurrentStateId;
        if (state.ToLower() != "none")
        {
            Debug.Log("try quit");
            Application.Quit();
        }
        else
        {
            var pause = UnityEngine.Object.FindObjectOfType<InGamePauseController>();

            if (pause.EnablePause)
            {
                if (pause.Paused)
                    pause.Abort(false);
                else
                    pause.TogglePause();
            }
            else
            {
                if (GameManager.Instance.UI.CurrentlyVisible)
                {
                    var go = GameObject.Find("Back");
                    if (go)
                    {
                        var btn = go.GetComponent<VRFillButton>();
                        if (btn)
                            btn.onClick.Invoke();
                    }
                    else
                    {
                        Debug.Log("try quit");
                        Application.Quit();
                    }
                }
                else
                {
                    foreach(Opponent opp in OpponentManager.Instance.RaceOpponents)
                        opp.EndOfRace(Opponent.EndOfRaceMode.AbortInRace);
                    Debug.Log("abort during start or end");
                }
            }
        }
    }
    public static void ForceViewNeckOrientation(float cameraRotationOffset)
    {
        // Stored globally and applied as a pitch to the camera's parent.
        Globals.cameraRotationOffset = cameraRotationOffset;
        Globals.Camera.transform.parent.localEulerAngles = new Vector3(cameraRotationOffset, 0, 0);
    }

    public static void HideCursor()
    {
        Cursor.visible = false;
    }

    public static void HideVRControllers()
    {
        VRController.neverShowControllers = true;
        VRController.HidePermanently();
    }

    public static void SetGameDataPath(string pathToGamedataFolder)
    {
        foreach (var path in JMonoSingleton<AssetLocator>.Instance.paths)
        {
            if(path.name == "gamedata")
            {
                // Every entry named "gamedata" gets the same folder for both its inEditor and exe
                // paths.
                path.inEditor = pathToGamedataFolder;
                path.exe = pathToGamedataFolder;
            }
        }
    }
}
