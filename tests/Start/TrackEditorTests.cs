using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using VRacer.TrackEditor;
using VRacerStart;
using Xunit;

/// <summary>
/// The track editor from the main menu, as the start joins it: the player's tracks, the editor's
/// tablet and gizmos, and the test race on the custom track.
/// </summary>
public class TrackEditorTests : GameTest
{
    string TrackFile => Directory.GetFiles(Path.Combine(DataPath, "CustomTrack")).Single();

    void OpenTheEditorList()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        Program.Run("click NavButton(Clone)#7");
        Program.Run("seconds 1");
    }

    static void Edit()
    {
        Program.Run("click TrackList/Edit");
        Program.Run("seconds 2");
    }

    static int[] Types => SequenceEditor.Instance.Segments.Select(s => s.Type).ToArray();

    static string Mouse(Vector3 world)
    {
        Vector3 p = GizmoDisplay.Instance.Camera.WorldToScreenPoint(world);
        return string.Format(CultureInfo.InvariantCulture, "mouse {0:F4} {1:F4}", p.x / UnityEngine.Screen.width, p.y / UnityEngine.Screen.height);
    }

    /// <summary>Drags the handle of the first gizmo of a kind that `gizmos` prints by dx, dy pixels.</summary>
    static void Drag(string gizmo, int dx, int dy)
    {
        string[] at = Scenes.Gizmos().Split('\n').First(l => l.StartsWith(gizmo)).Split(' ');
        double x = double.Parse(at[2], CultureInfo.InvariantCulture), y = double.Parse(at[3], CultureInfo.InvariantCulture);
        Program.Run(FormattableString.Invariant($"mouse {x} {y}"));
        Program.Run("down mouse");
        Program.Run(FormattableString.Invariant($"mouse {x + (double)dx / UnityEngine.Screen.width} {y + (double)dy / UnityEngine.Screen.height}"));
        Program.Run("frames 2");
        Program.Run("up mouse");
    }

    /// <summary>
    /// Rides as a player watching the road: every quarter second the mouse steers toward the
    /// middle of the road 20 m ahead, braking before the bends when fast, until done.
    /// </summary>
    static void Ride(Func<bool> done)
    {
        Program.Run("down mouse");
        for (int i = 0; i < 1200 && !done(); i++)
        {
            Transform bike = Globals.MainBike.motoRoot.transform;
            TrackInfo track = Globals.Track.TrackInfo;
            int segment = track.NearestTrackSegment(bike.position);
            int speed = int.Parse((RaceTests.Dashboard("Speed") ?? "0").Split(' ')[0]);
            Vector3 ahead = track.Center(segment + 4) - bike.position, far = track.Center(segment + 16 + speed / 8) - bike.position;
            double error = (Math.Atan2(ahead.z, ahead.x) - Math.Atan2(bike.forward.z, bike.forward.x)) * 180 / Math.PI;
            error -= 360 * Math.Round(error / 360);
            double bend = Vector3.Angle(new Vector3(far.x, 0, far.z), new Vector3(bike.forward.x, 0, bike.forward.z));
            string throttle = bend > 8 && speed > 200 ? "0" : "1";
            Program.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0:F2} {1}", (Math.Clamp(-0.05 * error, -1, 1) + 1) / 2, throttle));
            Program.Run("seconds 0.25");
        }
        Program.Run("up mouse");
    }

    [Fact]
    public void ATrackMadeWithAJumpAndPickupsIsSavedLoadedBackChangedAndRacedToTheFinish()
    {
        OpenTheEditorList();
        Program.Run("click TrackList/New");
        Program.Run("seconds 1");
        Edit();
        // the shape handles only; the back straight's end is dragged back to 100 m, a jump as long follows
        for (int i = 0; i < 4; i++)
        {
            Program.Run("click EditMode/Previous");
        }
        Program.Run("click LayoutPanel/Previous");
        CustomSegmentBase straight = SequenceEditor.Instance.Selected;
        Program.Run(Mouse(straight.WorldPosition(1f)));
        Program.Run("down mouse");
        Program.Run(Mouse(straight.transform.TransformPoint(0f, 0f, 100f)));
        Program.Run("frames 2");
        Program.Run("up mouse");
        Program.Run("click LayoutPanel/AddJump");
        Assert.Equal(new[] { 0, 0, 0, 2, 0, -1 }, Types);
        Assert.True(SequenceEditor.Instance.TrackLooped);
        // a row of pickups on the first straight (the A key outside VR), turbos made weapons
        Program.Run("click Tabs/Pickups");
        Program.Run("key A");
        foreach (string slot in new[] { "Slot", "Slot(Clone)#1", "Slot(Clone)#2" })
        {
            Program.Run("click PickupsPanel/Inspector/Slots/" + slot);
        }
        Program.Run("click Save");
        Program.Run("click Exit");
        Program.Run("seconds 1");
        Program.Run("click CustomTrack(Clone)/Name");
        Program.Run("type Canyon");

        EngineHost.Reset();
        OpenTheEditorList();
        Assert.Contains("CustomTrack(Clone)/Name [InputField] \"Canyon\"", EngineHost.Screen());
        Edit();
        Assert.Equal(new[] { 0, 0, 0, 2, 0, -1 }, Types);
        Assert.Equal(100f, SequenceEditor.Instance.Segments[3].Length, 1);
        Assert.Equal(new short[] { 2, 2, 2 }, SequenceEditor.Instance.Segments[0].data.pickups.Single().config);
        Program.Run("click LayoutPanel/Profiles/Profile(Clone)#2"); // the last curve's road, with kerbs
        Program.Run("click Save");
        Assert.Contains("\\\"profile\\\":1", File.ReadAllText(TrackFile));
        Program.Run("click Play");
        Program.Run("seconds 8");
        Assert.Equal(new[] { 0, 0, 0, 2, 0 }, FindCustomTrack().Segments.Take(5).Select(s => s.Type));
        Assert.Single(Globals.Track.speedData.nodes, n => n.type == VRacer.DataModel.SpeedNode.Type.Pickup);
        Program.Run("click Start");
        bool finished = false;
        Ride(() => (finished |= RaceTests.GameState == "endofrace") && RaceTests.UiState == "main.trackeditor.edittrack");
        Assert.True(finished);
        Assert.Equal("main.trackeditor.edittrack", RaceTests.UiState); // back in the editor, not on the podium
        Assert.Equal(2, Globals.RaceResults.lapCount); // a time trial's two laps
        Assert.True(Globals.RaceResults.time > 0);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheHeightAndBankGizmosDraggedALittleChangeTheTrackALittle()
    {
        OpenTheEditorList();
        Program.Run("click TrackList/New");
        Program.Run("seconds 1");
        Edit();
        for (int i = 0; i < 3; i++)
        {
            Program.Run("click EditMode/Previous"); // the height handles only
        }
        Drag("AxisMoveGizmo S_0", 0, 2);
        Program.Run("click EditMode/Next"); // the bank handles
        Drag("RotateGizmo S_0", 4, 0);
        Program.Run("click Save");

        Assert.InRange(SequenceEditor.Instance.Segments[0].data.height, 0.5f, 10f);
        Assert.InRange(Math.Abs(SequenceEditor.Instance.Segments[0].data.outRoll), 2f, 20f);
    }

    static CustomTrackRoot FindCustomTrack() => UnityEngine.Object.FindObjectsOfType<CustomTrackRoot>().Single(r => r.name == "CustomTrack");

    [Fact]
    public void AnUnclosedTrackIsRefusedWithItsWarningAndNotRacedAndADeletedTrackLeavesTheList()
    {
        OpenTheEditorList();
        Program.Run("click TrackList/New");
        Program.Run("seconds 1");
        Edit();
        Program.Run("click LayoutPanel/AddStraight"); // 600 m more: the end is far past the start
        Assert.False(SequenceEditor.Instance.TrackLooped);
        Program.Run("click Play");
        Program.Run("seconds 2");
        Assert.Contains("Popup(Clone)/Text [Text] \"Close the track first", EngineHost.Screen());
        Assert.Equal("ui", RaceTests.GameState);
        Program.Run("click Popup(Clone)/OK");
        Program.Run("click Undo");
        Assert.True(SequenceEditor.Instance.TrackLooped);
        Program.Run("click Exit");
        Program.Run("click Popup(Clone)/Cancel"); // leaves without saving
        Program.Run("seconds 1");
        Assert.Equal("main.trackeditor", RaceTests.UiState);

        Program.Run("click TrackList/Delete");
        Program.Run("click Popup(Clone)/OK");
        Program.Run("seconds 1");
        Assert.DoesNotContain("CustomTrack(Clone)", EngineHost.Screen());
        Assert.Empty(Directory.GetFiles(Path.Combine(DataPath, "CustomTrack")));
        Assert.Empty(EngineHost.Errors);
    }
}
