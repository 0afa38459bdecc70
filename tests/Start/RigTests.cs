/*
 * Integration tests that boot the game, sometimes with a headset, and drive it through command
 * strings given to Program.Run. They then check the bike's input vector, the datagrams sent to
 * seat and telemetry ports, the host API's effects, the on-screen text and the ad meshes. Install
 * builds a game folder under the test's data folder, so that config files written into its parent
 * are the ones the game reads. Static state (the VR controller list, Boot.GameFolder) is cleared
 * on construction and disposal, so each test starts from a fresh boot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Meltetor;
using Meltetor.VR;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.XR;
using VRacerStart;
using Xunit;

/// <summary>
/// What the game offers its hardware and a host program, as the start joins it: VR input (chest,
/// handlebar, sticks, buttons), the motion seats' telemetry, the host's API, the second screen,
/// the track ads and the debug tools.
/// </summary>
public class RigTests : GameTest, IDisposable
{
    public RigTests()
    {
        // each boot is a new run of the game: its controllers are found again
        typeof(VRController).GetField("_controllers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    void IDisposable.Dispose()
    {
        // Install sets this static. It is cleared first so that a later test that never calls
        // Install boots without this test's folder, and then the inherited disposal runs.
        Boot.GameFolder = null;
        Dispose();
    }

    /// <summary>The game installed in the test's folder (its data linked to the game's), so that the files the game reads beside its install are the test's; gives the install's folder.</summary>
    string Install()
    {
        string install = Path.Combine(DataPath, "install");
        string game = Path.Combine(install, "002_VRacer");
        Directory.CreateDirectory(game);
        // Only Resources is linked back to the real game. Everything else under install, such as
        // the cfg and json files the tests write, belongs to the test.
        Directory.CreateSymbolicLink(Path.Combine(game, "Resources"), Boot.ResourcesFolder);
        // Both the boot and the engine host point at the game folder, while the tests write their
        // configs one level up, into the folder returned below.
        Boot.GameFolder = game;
        EngineHost.DataPath = game;
        return install;
    }

    void BootToMenu(bool vr = false, ServerType? target = null)
    {
        Boot.Start(DataPath, vr, target);
        Program.Run("seconds 12");
    }

    /// <summary>
    /// The bike's input as read in Head mode. x is steering. y is throttle and brake, where 1 is
    /// full throttle, 0 is full brake and 0.5 is neither, as the expectations below show.
    /// </summary>
    static Vector2 BikeInput => Globals.MainBike.externalHardwareInput.GetInput(ControlMode.Head);

    [Fact]
    public void InVRTheRightTriggerAcceleratesAndLeaningTheHeadSteers()
    {
        BootToMenu(vr: true);
        RaceTests.Play(2, 1);
        Program.Run("down RIndexTrigger");
        Program.Run("seconds 6");
        Assert.Equal(new Vector2(0f, 1f), BikeInput);
        float heading = Globals.MainBike.motoRoot.eulerAngles.y;

        Program.Run("head 0.1 0 0");
        Program.Run("seconds 1");
        Assert.Equal(0.5f, BikeInput.x, 3); // 10 cm of the 20 cm lean range
        Assert.True(Mathf.DeltaAngle(heading, Globals.MainBike.motoRoot.eulerAngles.y) > 10f);
        Assert.True(Globals.MainBike.Gears.CurrentSpeed > 30f);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheHandlebarModeChosenInTheOptionsSteersWithTheControllersTilt()
    {
        BootToMenu(vr: true);
        // Opens the Options page whose controls the following clicks address.
        Program.Run("click NavButton(Clone)#6");
        Program.Run("seconds 1");
        Program.Run("click Options/Controls/Modes/Handlebar");
        Program.Run("slide Options/Controls/Balance 1");
        Program.Run("click Options/Back");
        Program.Run("seconds 1");
        RaceTests.Play(2, 1);
        Program.Run("hand L -0.2 0 0");
        Program.Run("hand R 0.2 0 0.03"); // the right hand forward: a right turn
        Program.Run("head 0.1 0 0"); // the head's lean no longer counts
        Program.Run("seconds 1");

        // Choosing Handlebar stores mode 1 in the default input.
        Assert.Equal(1, InputController.Instance.DefaultInput.mode);
        // The hands are 0.4 apart on x, and the right one is 0.03 forward. So the sine of the tilt
        // is 0.03 / 0.4011 ≈ 0.0748, and divided by 0.15 that gives a steer of ≈ 0.499.
        Assert.Equal(0.03f / new Vector3(0.4f, 0f, 0.03f).magnitude / 0.15f, BikeInput.x, 3); // of the 0.15 range
        Program.Run("hand R 0.2 0 0");
        Program.Run("seconds 1");
        // With both hands level again, nothing is forward, so the steer returns to zero.
        Assert.Equal(0f, BikeInput.x, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheSticksUnderTheDeadZoneAndTheBrakeOverTheThrottleAsTheDefaultInputMapsThem()
    {
        BootToMenu(vr: true);
        RaceTests.Play(2, 1);
        Program.Run("stick L 0.08 0");
        Program.Run("seconds 1");
        // A stick at 0.08 lies inside the dead zone and gives no steer at all.
        Assert.Equal(0f, BikeInput.x, 3);
        Program.Run("stick L 0.6 0"); // head and stick add up
        Program.Run("seconds 1");
        Assert.Equal(0.6f, BikeInput.x, 2);
        Program.Run("stick L 0 0");

        float autoBrake = Globals.MainBike.Gears.gearSettings.autoBrake;
        // With neither trigger held, y is the half-way point lowered by half the bike's autoBrake.
        Assert.Equal(0.5f - autoBrake / 2, BikeInput.y); // no pedal: the bike's own brake
        Program.Run("down RIndexTrigger");
        Program.Run("down RHandTrigger");
        Assert.Equal(0f, BikeInput.y); // the brake wins
        Program.Run("up RHandTrigger");
        Program.Run("up RIndexTrigger");

        InputController.Instance.DefaultInput.useAccelerationHandle = true; // as the options' throttle choice sets it
        // 80 minus the 55 where the throttle starts is 25. So y = 0.5 + 25/40/2 = 0.8125.
        Program.Run("hand R 0 0 0 80"); // twisted 25 of the 40 degrees from none (55) to full (95)
        Assert.Equal(0.5f + 25f / 40 / 2, BikeInput.y, 3);
        // A twist of 300 degrees falls outside the 55 to 95 range. It counts as no throttle, so
        // only the auto brake remains.
        Program.Run("hand R 0 0 0 300"); // twisted the other way: none
        Assert.Equal(0.5f - autoBrake / 2, BikeInput.y, 3);
    }

    [Fact]
    public void AButtonOfTheDefaultInputIsRemappedToTheNextPressed()
    {
        BootToMenu(vr: true);
        Program.Run("click NavButton(Clone)#6");
        Program.Run("seconds 1");
        Program.Run("click Options/Controls/Buttons/brakeButton");
        // While the remap waits, the button's label asks for a press.
        Assert.Contains("brakeButton [Button] \"Press a button\"", EngineHost.Screen());
        Program.Run("click Options/Controls/Buttons/fireButton"); // no click is delivered while it waits
        Program.Run("down LHandTrigger");
        Program.Run("up LHandTrigger");
        Program.Run("frames 2");

        Assert.Contains("brakeButton [Button] \"Left grip\"", EngineHost.Screen());
        // fireButton keeps its old mapping, which shows that the second click did not start a
        // second remap.
        Assert.Contains("fireButton [Button] \"Left trigger\"", EngineHost.Screen());
        // The remap is stored in the default input itself. The VR trigger it resolves to now reads
        // the left grip's axis.
        Assert.Equal("VR Left Grip", VRInput.GetTrigger(InputController.Instance.DefaultInput.brakeButton).axisName);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AMarkerFileForcesTheControllersMode()
    {
        // The empty file's presence alone is what selects the Vive mode at boot.
        File.WriteAllText(Path.Combine(DataPath, "vive.txt"), "");
        BootToMenu(vr: true);
        Assert.Equal(VRController.Mode.Vive, VRController.CurrentMode);
    }

    [Fact]
    public void TheHandsCalibrationWrittenForADeviceIsTheOffsetItsControllersGet()
    {
        string install = Install();
        EngineHost.XRDevicePresent(true);
        MakeGlobals(ServerType.Local);
        Transform hand = new GameObject("hand").transform;
        Meltetor.HandCalibrator calibrator = Make<Meltetor.HandCalibrator>("calibrator", c =>
        {
            c.rightHand = hand;
            c.info = c.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            c.tutorial = c.tutorialSteps = c.info;
            c.buttons = new GameObject("buttons");
        });
        hand.localPosition = new Vector3(0.01f, -0.02f, 0.03f);
        hand.localRotation = Quaternion.Euler(10f, 20f, 0f);
        // Completing the calibration writes the hand's pose to a json file named after the right
        // controller's device name, under the data folder's controllers directory.
        calibrator.CalibrationComplete();
        calibrator.enabled = false;

        string file = Path.Combine(DataPath, "controllers", XRStand.RightController + ".json");
        // The positioner reads calibrations from the game folder's StreamingAssets/Controllers.
        // The test copies the written file there before the positioner is made.
        Directory.CreateDirectory(Path.Combine(install, "002_VRacer", "StreamingAssets", "Controllers"));
        File.Copy(file, Path.Combine(install, "002_VRacer", "StreamingAssets", "Controllers", Path.GetFileName(file)));
        Transform[] t = Enumerable.Range(0, 4).Select(i => new GameObject("t" + i).transform).ToArray();
        VRHandControllerPositioner positioner = Make<VRHandControllerPositioner>("positioner", p =>
        {
            p.leftHandOffset = t[0];
            p.rightHandOffset = t[1];
            p.leftHand = t[2];
            p.rightHand = t[3];
        });
        // The positioner turns itself off once it has applied a calibration, so waiting for that
        // marks the end of its search.
        Assert.True(RunUntil(() => !positioner.enabled));

        Assert.True(positioner.ControllerTypeFound);
        Assert.True((t[1].localPosition - hand.localPosition).magnitude < 1e-4f);
        Assert.True(Quaternion.Angle(t[0].localRotation, hand.localRotation) < 0.01f);
    }

    /// <summary>The names the XR stand-in gives its devices.</summary>
    static class XRStand
    {
        /// <summary>
        /// The device name the test's XR device reports for the right controller, and so the name
        /// of the calibration file.
        /// </summary>
        public const string RightController = "Oculus Touch Controller - Right";
    }

    [Fact]
    public void TheMotionSeatsGetTheBikesSpeedAndLeanOverUdp()
    {
        using UdpClient seat = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using UdpClient telemetry = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        string install = Install();
        // The sockets are bound to port 0, so the OS picks free ports. Their numbers go into the
        // cfg files that the seat and telemetry senders read from the install folder.
        File.WriteAllText(Path.Combine(install, "hsimracing.cfg"), "{ \"ip\": \"127.0.0.1\", \"port\": " + ((IPEndPoint)seat.Client.LocalEndPoint).Port + ", \"refreshRate\": 1000 }");
        File.WriteAllText(Path.Combine(install, "telemetry.cfg"), "{ \"ip\": \"127.0.0.1\", \"port\": " + ((IPEndPoint)telemetry.Client.LocalEndPoint).Port + ", \"refreshRate\": 5 }");
        BootToMenu();
        RaceTests.Play(2, 1);
        // Mouse toward the right with the button held: throttle while turning right, which the
        // lean checks below rely on.
        Program.Run("mouse 0.8 1");
        Program.Run("down mouse");
        Program.Run("seconds 6");

        List<string> speeds = new List<string>();
        // Datagrams gather across the polls that RunUntil repeats. It succeeds once any non-empty
        // reading other than "000" has arrived, meaning the bike is moving.
        Assert.True(RunUntil(() => Receive(seat, speeds).Any(s => s.Length > 0 && s != "000")));
        Assert.All(speeds.Where(s => s.Length > 0), s => Assert.Matches("^[0-9]{3}$", s)); // km/h, three digits
        Program.Run("key Escape");
        List<string> frames = new List<string>();
        Assert.True(RunUntil(() => Receive(telemetry, frames).Any(f => f.Contains("\"paused\":true"))));
        // The most recent frame is parsed. It is the paused one, or a later frame sent while the
        // game stays paused.
        JObject paused = JObject.Parse(frames.Last());
        Gears gears = Globals.MainBike.Gears;
        // as the bike was at the last physics step
        Assert.InRange((float)paused["speed"] - gears.CurrentSpeed, -1f, 1f);
        Assert.Equal(gears.CurrentGear, (int)paused["gear"]);
        // The reported roll is the bike's bank amount scaled by its max bank angle, within one
        // degree.
        Assert.InRange((float)paused["rotation"]["z"] - Globals.MainBike.BankAmount * gears.gearSettings.maxBankAngle, -1f, 1f);
        Assert.True((float)paused["rotation"]["z"] < -10f); // leaning into the right turn
        Assert.Empty(EngineHost.Errors);
    }

    static List<string> Receive(UdpClient client, List<string> into)
    {
        IPEndPoint from = null;
        // Poll with a zero timeout never blocks. The loop drains every pending datagram and
        // returns the same list, so callers can test everything received so far.
        while (client.Client.Poll(0, SelectMode.SelectRead)) // an empty datagram counts too
        {
            into.Add(Encoding.UTF8.GetString(client.Receive(ref from)));
        }
        return into;
    }

    [Fact]
    public void ASeatConfigWithNoPortIsReportedAndTheRaceRunsWithoutTheSeat()
    {
        // A seat config with no port makes the seat's init fail. The error is logged, HSimRacing
        // is disabled and the bike's controller is disabled too, yet the race still starts and the
        // bike gains speed.
        File.WriteAllText(Path.Combine(Install(), "hsimracing.cfg"), "{ \"ip\": \"127.0.0.1\" }");
        BootToMenu();
        Assert.Contains(EngineHost.Errors, e => e.Contains("Telemetry init failed"));
        Assert.False(HSimRacing.Instance.enabled);
        RaceTests.Play(2, 1);
        Program.Run("mouse 0.5 1");
        Program.Run("down mouse");
        Program.Run("seconds 6");
        Assert.True(Globals.MainBike.Gears.CurrentSpeed > 10f);
        Assert.False(Globals.MainBike.GetComponent<HSimRacingController>().enabled);
    }

    [Fact]
    public void TheTelemetryFrameKeepsAnglesWithinAHalfTurnAndTurnsThroughTheShortWay()
    {
        Telemetry.TelemetryData data = new Telemetry.TelemetryData();
        data.UpdateRotation(new Vector3(0f, 170f, 350f), 0.1f);
        // Yaw 190 is stored as -170 so it stays within ±180. Roll goes from 350 to 10 the short
        // way, +20 degrees rather than -340, and 20 over 0.1 s is 200 per second.
        data.UpdateRotation(new Vector3(0f, 190f, 10f), 0.1f);
        Assert.Equal(new Vector3(0f, -170f, 10f), data.rotation);
        Assert.Equal(new Vector3(0f, 200f, 200f), data.angularVelocity); // 20 degrees in a tenth of a second
        data.turbo = data.collision = true;
        // Event flags are cleared after a frame, so a turbo or collision is reported once.
        data.ClearEvents();
        Assert.False(data.turbo || data.collision);
    }

    [Fact]
    public void TheHostsEscapePausesTheRaceAndItsOwnInputIsReportedUnsupported()
    {
        BootToMenu();
        IntegrationAPI.ForceViewNeckOrientation(-10f);
        IntegrationAPI.HideVRControllers();
        // Hiding the controllers moves every one of them to layer 1.
        Assert.All(VRController.Controllers, c => Assert.Equal(1, c.gameObject.layer));
        RaceTests.Play(2, 1);
        Program.Run("seconds 4");
        InGamePauseController pause = UnityEngine.Object.FindObjectOfType<InGamePauseController>();

        IntegrationAPI.TryEscape();
        Program.Run("frames 2");
        Assert.True(pause.Paused);
        Assert.Contains("PauseWindow/Resume [Button]", EngineHost.Screen());
        // The neck angle of -10 reads back as 350 in the Euler angles, and DeltaAngle(0, 350)
        // turns that into -10.
        Assert.Equal(-10f, Mathf.DeltaAngle(0f, Globals.Camera.transform.parent.localEulerAngles.x), 3);
        IntegrationAPI.SetExternalInput(new MouseInput(true));
        // Single also checks that this refusal is the only error logged so far.
        Assert.Contains("OverrideController Not Supported", EngineHost.Errors.Single());
    }

    [Fact]
    public void TheDebugKeyChordShowsTheDebugPageAndItsWindow()
    {
        Boot.Start(DataPath);
        // The three keys are held together from the start of the boot. This chord is what adds the
        // Debug button to the menu.
        foreach (string key in new[] { "D", "E", "B" })
        {
            Program.Run("down " + key);
        }
        Program.Run("seconds 12");
        Assert.Contains("[Button] \"Debug\"", EngineHost.Screen());
        Program.Run("click NavButton(Clone)#9");
        Program.Run("click Debug/Window");
        Assert.Contains("DebugWindow/Feedback [Text] \"AA=1 DynRes=1 Sharpen=None\"", EngineHost.Screen());
        Program.Run("click DebugWindow/AA");
        // Clicking AA steps the anti-aliasing from 1 to 2, and the feedback text shows the new
        // value.
        Assert.Contains("Feedback [Text] \"AA=2", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ThePCBuildsSecondScreenIsOnWithItsCaptureConfig()
    {
        File.WriteAllText(Path.Combine(Install(), "captureConfig.json"), "{ \"mainScreen\": { \"aspect\": 0.5, \"userName\": \"Streamer\" } }");
        BootToMenu(target: ServerType.QuestPC);
        // The view's width is the screen height times the aspect 0.5, rounded. For example, a
        // height of 1080 gives 540x1080.
        Assert.Contains("SecondScreen/View [View] " + Mathf.RoundToInt(Screen.height * 0.5f) + "x" + Screen.height, EngineHost.Screen());
        // The capture config's userName replaces the profile's name.
        Assert.Equal("Streamer", Globals.Profile.name);
        Program.Run("key F9");
        Assert.True(UnityEngine.Object.FindObjectOfType<OBSRecorder>().Recording);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheTracksAdBoardsShowAnAdOfTheirShape()
    {
        BootToMenu();
        RaceTests.Play(2, 1);
        // Sorting by ratio, largest first, puts the wide board at index 0 and the square board at
        // index 1.
        Pub[] boards = UnityEngine.Object.FindObjectsOfType<Pub>().OrderByDescending(p => p.ratio).ToArray();
        Assert.Equal(2, boards.Length);
        Assert.Null(UnityEngine.Object.FindObjectOfType<PubRenderer>()); // done as the track loaded
        Vector2[] wide = boards[0].GetComponent<MeshFilter>().sharedMesh.uv;
        Assert.Equal(new Vector2(0f, 0.5f), wide.Aggregate(Vector2.Min)); // the wide ad, at the top
        Assert.Equal(new Vector2(1f, 1f), wide.Aggregate(Vector2.Max));
        Vector2[] square = boards[1].GetComponent<MeshFilter>().sharedMesh.uv;
        // The square ad sits in the lower half of the atlas (top v 0.5) and is 0.5 wide in u, so
        // it covers a square quarter.
        Assert.Equal(0.5f, square.Aggregate(Vector2.Max).y);
        Assert.Equal(0.5f, square.Aggregate(Vector2.Max).x - square.Aggregate(Vector2.Min).x);
    }
}
