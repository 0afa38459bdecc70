/*
 * Exercises the custom track manager and track format end to end. It covers creating numbered
 * track files in the data folder, editing a clone and saving it, reloading it and building it for
 * a race, the compressed shared form, skipping unreadable files, segments chaining with the end
 * connector, and file numbering after a delete. The constructor sets up local globals with a user
 * profile and a manager with default editor settings. NewTrack creates a file and returns the
 * track at the returned index of a fresh read from disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallaVia.TrackEditor;
using UnityEngine;
using VRacer.TrackEditor;
using Xunit;

public class CustomTrackTests : GameTest
{
    readonly CustomTrackManager _manager;

    public CustomTrackTests()
    {
        // The profile name becomes each new track's author and, lower-cased, part of its file
        // name.
        MakeGlobals(ServerType.Local).profile = new VRacer.DataModel.UserProfile { name = "Ann" };
        _manager = Make<CustomTrackManager>("tracks", m => m.settings = ScriptableObject.CreateInstance<TrackEditorSettings>());
        Assert.Empty(_manager.GetUserTracksFromDisk()); // the editor's list is read before a track is made
    }

    CustomTrackFormat NewTrack()
    {
        int index = _manager.CreateNewUserTrackOnDisk();
        // The index refers to the list read back from disk, not to any earlier list.
        return _manager.GetUserTracksFromDisk()[index];
    }

    /// <summary>
    /// Type codes of the segments in order; a new track has four type 0 segments followed by the
    /// end connector, -1.
    /// </summary>
    static int[] Types(CustomTrackFormat t) => t.Segments.Select(s => s.Type).ToArray();

    [Fact]
    public void AnEditedTrackIsSavedToDiskAndBuiltBackWithTheSameSegments()
    {
        int index = _manager.CreateNewUserTrackOnDisk();
        CustomTrackFormat starter = _manager.GetUserTracksFromDisk()[index];
        Assert.Equal("Track_1", starter.name);
        Assert.Equal("Ann", starter.author);
        Assert.True(File.Exists(Path.Combine(DataPath, "CustomTrack", "customTrack_ann_1.json")));

        // What the editor does: edit a copy, insert a loop and a jump before the end connector, save.
        CustomTrackFormat edited = starter.Clone();
        // PostLoad builds the segment objects under the transform, which Create and the world
        // positions depend on.
        edited.PostLoad(new GameObject("editor").transform);
        Assert.Equal(new[] { 0, 0, 0, 0, -1 }, Types(edited));
        // Type 1 makes a Loop and type 2 a Jump, as the types of the race track confirm.
        Loop loop = (Loop)edited.Create(edited.Segments[0].transform.parent, 1, 4);
        loop.extraData.radius = 80;
        Jump jump = (Jump)edited.Create(edited.Segments[0].transform.parent, 2, 5);
        jump.extraData.gap = -25;
        jump.data.height = 6;
        jump.data.outRoll = 15;
        // Inserted at index 4, just before the end connector, giving 0,0,0,0,1,2,-1.
        edited.Segments.InsertRange(4, new CustomSegmentBase[] { loop, jump });
        // Two pickup rows: one at position 99 with a config and one without any config; only the
        // first comes back after the reload.
        edited.Segments[0].data.pickups = new List<SegmentPickups> { new SegmentPickups { pos = 99, config = new List<short> { 1, 0, 2 } }, new SegmentPickups { pos = 1 } };
        edited.RefreshSegments();
        // VerifyFurniture fills the furniture list, which holds 6 entries after the reload, so one
        // entry can be edited and checked.
        edited.VerifyFurniture();
        edited.furniture[2].data[1] = 3;
        _manager.SaveUserTrackToDisk(edited);

        CustomTrackFormat reloaded = _manager.GetUserTracksFromDisk().Single(t => t.id == starter.id);
        CustomTrackRoot built = new GameObject("race").AddComponent<CustomTrackRoot>();
        built.Load(reloaded);
        // Reads the track the root loaded from its private field.
        CustomTrackFormat race = (CustomTrackFormat)EngineHost.Get(built, "_loadedTrack");

        Assert.Equal(new[] { 0, 0, 0, 0, 1, 2, -1 }, Types(race));
        // The starter's second segment is a straight with an angle of -180 and a length of 600,
        // and the reload keeps both.
        Assert.Equal(-180f, ((Straight)race.Segments[1]).extraData.angle);
        Assert.Equal(600f, race.Segments[1].data.length);
        Assert.Equal(80f, ((Loop)race.Segments[4]).extraData.radius);
        Assert.Equal(-25f, ((Jump)race.Segments[5]).extraData.gap);
        SegmentPickups row = Assert.Single(race.Segments[0].data.pickups);
        Assert.Equal(new short[] { 1, 0, 2 }, row.config);
        Assert.Equal(29, row.pos); // brought back onto the 150 m segment's 30 slots
        Assert.Equal(6, race.furniture.Count);
        Assert.Equal(3, race.furniture[2].data[1]);
        for (int i = 0; i < 6; i++)
        {
            // Each of the six segments must end at the same world point as in the editor copy.
            Vector3 expected = edited.Segments[i].WorldPosition(1f);
            Assert.True((expected - race.Segments[i].WorldPosition(1f)).magnitude < 1e-3f, "segment " + i + " ends elsewhere");
        }
        // Both copies serialize to identical JSON, so the save and build lose nothing.
        Assert.Equal(edited.ToJSON(), race.ToJSON());
    }

    [Fact]
    public void TheSharedFormIsCompressedJsonAndUnreadableTracksAreSkipped()
    {
        int index = _manager.CreateNewUserTrackOnDisk();
        CustomTrackFormat track = _manager.GetUserTracksFromDisk()[index];

        // The shared form is turned back into a track with Deserialize and must match the original
        // JSON.
        CustomTrackFormat received = CustomTrackFormat.Deserialize(_manager.GetSerializedTrack(track.id));
        Assert.Equal(track.ToJSON(), received.ToJSON());

        // Malformed JSON is logged and left out of the list.
        File.WriteAllText(Path.Combine(DataPath, "CustomTrack", "customTrack_ann_2.json"), "{ broken");
        // An older file with no id and an unknown segment type 7.
        File.WriteAllText(Path.Combine(DataPath, "CustomTrack", "customTrack_ann_3.json"), "{\"name\":\"old\",\"segments\":[{\"type\":7,\"data\":\"{\\\"data\\\":{\\\"tW\\\":0}}\"}]}");
        List<CustomTrackFormat> tracks = _manager.GetUserTracksFromDisk();
        // The created track and the old file are loaded; the broken one is skipped.
        Assert.Equal(2, tracks.Count);
        Assert.Contains(EngineHost.Errors, e => e.Contains("Error trying to read custom track"));

        CustomTrackFormat old = tracks.Single(t => t.name == "old");
        Assert.NotEqual("0", old.id); // given an id, kept in its file
        Assert.Contains(old.id, File.ReadAllText(Path.Combine(DataPath, "CustomTrack", "customTrack_ann_3.json")));
        old.PostLoad(new GameObject("old").transform);
        Assert.Equal(new[] { 0, -1 }, Types(old)); // an unknown type is built as a straight
        // Values missing from the old file fall back to the defaults.
        Assert.Equal(SettingsBase.DefaultLength, old.Segments[0].Length);
        Assert.Equal(new Vector3(4.5f, 16, 4.5f), old.Segments[0].WidthInfo);
    }

    [Fact]
    public void EachSegmentStartsWhereTheLastEndsAndTheEndConnectorClosesOnlyATrackEndingBehindItsStart()
    {
        CustomTrackFormat track = NewTrack();
        track.PostLoad(new GameObject("editor").transform);
        track.RefreshSegments();
        for (int i = 1; i < track.Segments.Count; i++)
        {
            // Every segment starts at the world point where the previous one ends.
            Assert.True((track.Segments[i].transform.position - track.Segments[i - 1].WorldPosition(1f)).magnitude < 1e-3f, "segment " + i + " starts elsewhere");
        }
        EndConnector end = (EndConnector)track.Segments.Last();
        Assert.True(end.IsMostlyAligned);
        Assert.InRange(end.Length, 20f, 21f); // the 170 m straight comes back about 20 m behind the 150 m one
        // The end connector ends at the start of the first segment, closing the loop.
        Assert.True((end.WorldPosition(1f) - track.Segments[0].WorldPosition(0f)).magnitude < 1e-3f);

        track.Segments.Insert(4, track.Create(track.Segments[0].transform.parent, 0, 4));
        track.RefreshSegments();
        Assert.False(end.IsMostlyAligned); // 100 m more: the end is past the start
        // A connector that is not aligned gets a length of zero.
        Assert.Equal(0f, end.Length);
    }

    [Fact]
    public void ANewTrackTakesTheFirstFreeFileNumberAndADeletedOneLeavesDiskAndList()
    {
        CustomTrackFormat first = NewTrack();
        _manager.CreateNewUserTrackOnDisk();
        string folder = Path.Combine(DataPath, "CustomTrack");
        // The second track takes file number 2.
        Assert.True(File.Exists(Path.Combine(folder, "customTrack_ann_2.json")));

        _manager.DeleteUserTrackFromDisk(first);
        Assert.False(File.Exists(Path.Combine(folder, "customTrack_ann_1.json")));
        Assert.DoesNotContain(_manager.GetUserTracksFromDisk(), t => t.id == first.id);
        // The freed number 1 and its default name are used again, but with a new id.
        CustomTrackFormat again = NewTrack();
        Assert.Equal("Track_1", again.name);
        Assert.NotEqual(first.id, again.id);
        // The deleted file is gone, so only two files remain.
        Assert.Equal(2, Directory.GetFiles(folder).Length);
    }
}
