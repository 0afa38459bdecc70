using System.IO;
using UnityEngine;
using VRacerStart;

/// <summary>
/// An example of a host program (a rig's or an arcade's software) that runs the game in its own
/// process and drives it through IntegrationAPI: its game data folder, the cursor and the VR
/// controllers hidden, the view tilted, then, during a race, an input of its own and escape.
/// </summary>
public static class IntegrationExample
{
    /// <summary>The host's input: steer a little right, full throttle.</summary>
    private class HostInput : IExternalHardwareInput
    {
        public float PressAccelerateTime => 0f;

        public Vector2 GetInput(ControlMode controlMode) => new Vector2(0.3f, 1f);
    }

    public static void Main(string[] args)
    {
        string data = args.Length > 0 ? args[0] : Boot.DefaultDataPath;
        Boot.Start(data);
        IntegrationAPI.SetGameDataPath(Path.Combine(Path.GetFullPath(data), "gamedata"));
        IntegrationAPI.HideCursor();
        IntegrationAPI.HideVRControllers();
        IntegrationAPI.ForceViewNeckOrientation(-10f);

        // a quick race, as the player starts it
        foreach (string line in new[] { "seconds 12", "click NavButton(Clone)#2", "seconds 1", "click NavButton(Clone)#1", "seconds 1", "click Play", "seconds 8", "click Start", "seconds 5" })
        {
            Program.Run(line);
        }
        IntegrationAPI.SetExternalInput(new HostInput());
        Program.Run("seconds 2");
        IntegrationAPI.TryEscape();
        Program.Run("seconds 1");
        Program.Run("screen");
        EngineHost.Quit();
    }
}
