/*
 * Records a bike ride into a BikeAnimationController as per-frame BikeData samples, copies it into
 * a RaceReplayManager.PlayerData, and checks every frame of the copy before an Opponent plays it
 * back as a ghost. Other tests feed the encoder's own output, altered, back to Decode, and derive
 * per-segment time splits against a ring-shaped TrackInfo built from a mesh. The last test checks
 * that a TransformInterpolator shows a fixed-step mover between its steps and does not blend a
 * teleport.
 */
using System.Collections.Generic;
using System.IO;
using Meltetor;
using UnityEngine;
using VRacer.DataModel;
using Xunit;

public class RideTests : GameTest
{
    /// <summary>
    /// Only speed, side leaning (a tenth of the speed), position and yaw vary between samples; the
    /// other inputs and the 5 degree roll stay constant.
    /// </summary>
    static BikeData Sample(float speed, Vector3 position, float yaw)
    {
        return new BikeData(0.1f * speed, -0.2f, speed, 0.3f, -0.4f, position, Quaternion.Euler(0, yaw, 5));
    }

    /// <summary>
    /// Gives a ride of four frames, 0 to 3, from three samples, with a user and a race time that
    /// the replay copy must carry.
    /// </summary>
    static BikeAnimationController Ride()
    {
        BikeSkin skin = new BikeSkin();
        skin.Deserialize2("1|2|0|1020001|-1|7");
        BikeAnimationController ride = new BikeAnimationController(skin) { User = "Ann", raceTime = 12.5f };
        ride.Record(0, Sample(10, Vector3.zero, 0));
        ride.Record(1, Sample(20, new Vector3(0, 0, 1), 10));
        ride.Record(3, Sample(40, new Vector3(0, 1, 3), 30)); // the timer jumped: frame 2 takes this sample too
        return ride;
    }

    [Fact]
    public void ARecordedRideIsKeptInAReplayAndPlayedBackByAGhost()
    {
        BikeAnimationController recorded = Ride();
        // The replay entry is built from the recorded ride, and its Animation must be a distinct
        // controller holding equal data.
        RaceReplayManager.PlayerData kept = new RaceReplayManager.PlayerData(recorded, "Ann", 3, "livery");
        BikeAnimationController played = kept.Animation;

        Assert.NotSame(recorded, played);
        Assert.Equal("Ann", played.User);
        Assert.Equal(12.5f, played.RaceTime);
        Assert.Equal(recorded.Skin.Serialize2(), played.Skin.Serialize2());
        // Four frames although only three samples were recorded, because the count covers frames 0
        // to 3.
        Assert.Equal(4, played.TotalFrameCount);
        for (int i = 0; i < 4; i++)
        {
            BikeData a = recorded.Evaluate(i), b = played.Evaluate(i);
            Assert.Equal((a.sideLeaningInput, a.forwardLeaningInput, a.speed, a.bankInput, a.bankAmount, a.Position, a.Rotation),
                (b.sideLeaningInput, b.forwardLeaningInput, b.speed, b.bankInput, b.bankAmount, b.Position, b.Rotation));
        }
        // Frame 2 was skipped by the recorder, so it holds the frame 3 sample at speed 40 rather
        // than a value between 20 and 40.
        Assert.Equal(40f, played.Evaluate(2).speed);

        Opponent ghost = new Opponent("Ann", true, played, Vector3.zero, Quaternion.identity);
        Assert.Same(played, ghost.ReplayAnim);
        // Four frames at 90 frames a second give 4 / 90, about 0.0444 s, compared to five
        // decimals.
        Assert.Equal(4 / 90f, ghost.AnimationLength, 5);
        // A fractional frame interpolates: halfway between frame 0 (speed 10, z 0) and frame 1
        // (speed 20, z 1) gives speed 15 and z 0.5.
        BikeData between = played.Evaluate(0.5f);
        Assert.Equal(15f, between.speed, 4);
        Assert.Equal(new Vector3(0, 0, 0.5f), between.Position);
        Assert.False(ghost.EndOfAnimation);
        // Evaluating frame 3 alone is enough for the ghost to report the end of its animation.
        played.Evaluate(3f);
        Assert.True(ghost.EndOfAnimation);
        ghost.Rewind();
        Assert.Equal(0f, played.CurrentFrame);
    }

    [Fact]
    public void DataThatIsNotAWholeRideIsRefused()
    {
        // Each corrupted input starts from a real encoding, so it differs from valid data in one
        // way only.
        byte[] data = Ride().EncodeToByteArray();
        Assert.Null(BikeAnimationController.Decode(null));
        Assert.Throws<InvalidDataException>(() => BikeAnimationController.Decode(new byte[] { 1, 2, 3, 4, 5, 6 }));
        byte[] version = (byte[])data.Clone();
        // Overwrites the byte the test treats as the version with an unsupported value.
        version[4] = 9;
        Assert.Throws<InvalidDataException>(() => BikeAnimationController.Decode(version));
        // Dropping the last 12 bytes cuts the ride short, which must throw rather than decode a
        // partial ride.
        Assert.Throws<InvalidDataException>(() => BikeAnimationController.Decode(data[..(data.Length - 12)]));
    }

    /// <summary>A ring track of 40 points, 100 m around its centre, driven counter-clockwise.</summary>
    static TrackInfo Ring()
    {
        // Each of the 40 steps adds an inner point at radius 95 and an outer one at 105, so the
        // road is 10 m wide around radius 100, and the v coordinate i / 40 marks the progress
        // around the ring.
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        for (int i = 0; i < 40; i++)
        {
            float a = i * Mathf.PI * 2 / 40;
            Vector3 outward = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
            vertices.Add(outward * 95);
            uvs.Add(new Vector2(0, i / 40f));
            vertices.Add(outward * 105);
            uvs.Add(new Vector2(1, i / 40f));
        }
        Mesh mesh = new Mesh();
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        MeshFilter filter = new GameObject("track").AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        return new TrackInfo(filter, false);
    }

    [Fact]
    public void AGhostGivesTheTimeSplitsOfEachSegmentOverTheLaps()
    {
        TrackInfo track = Ring();
        BikeAnimationController ghost = new BikeAnimationController(new BikeSkin()) { raceTime = 4 };
        for (int f = 0; f <= 378; f++) // from a tenth of a lap before the line, two laps of 2 s at 90 frames a second
        {
            // Angle of (f - 18) / 180 turns: frame 18 sits on the line at angle 0, a lap takes 180
            // frames (2 s), and frame 378 ends exactly two laps after the line.
            float a = (f - 18) / 180f * Mathf.PI * 2;
            ghost.Record(f, Sample(100, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 100, 0));
        }
        ghost.ComputeTimeSplits(track);

        Assert.Equal(0.5f, ghost.GetTimeSplit(0.8f, 2), 1); // just past the line at 0.3 s: the ride before it is in no lap
        Assert.Equal(0.5f, ghost.GetTimeSplit(1.7f, 20), 1); // half a lap reached at 1.2 s: 0.5 s behind
        Assert.Equal(-0.5f, ghost.GetTimeSplit(2.7f, 60), 1); // lap 2, 3.2 s into the ride: 0.5 s ahead
        Assert.Equal(2.2f, ghost.GetTimeFromProgress(100, 39), 1);
        Assert.Equal(1f, ghost.GetTimeSplit(5f, 500)); // past the ride's end: against its race time
        // A negative segment gives a split of 0.
        Assert.Equal(0f, ghost.GetTimeSplit(5f, -1));
    }

    /// <summary>What a bike does each fixed step: moves itself, here 1 m forward.</summary>
    class Mover : MonoBehaviour
    {
        /// <summary>
        /// Moves 1 m per fixed step, so the bike's z counts the fixed steps run so far.
        /// </summary>
        void FixedUpdate() { transform.position += Vector3.forward; }
    }

    [Fact]
    public void ABikeMovedInFixedStepsIsShownBetweenItsStepsAndATeleportIsNotBlended()
    {
        Transform bike = Make<Mover>("bike", b => b.gameObject.AddComponent<TransformInterpolator>()).transform;
        for (int i = 0; i < 20; i++)
        {
            EngineHost.Frame(); // frames of 1/60 s, steps of 1/50 s
            // Before the first fixed step there is no earlier step to interpolate from, so the
            // check starts once fixedTime is past 0.
            if (Time.fixedTime > 0)
                Assert.Equal(Time.time / Time.fixedDeltaTime - 1, bike.position.z, 3); // one step behind, smoothly
        }

        // Setting the position outside a fixed step is a teleport; three frames later x is exactly
        // 10 and z has grown only by the few steps run since, so nothing was blended back toward
        // the old position.
        bike.position = new Vector3(10, 0, 0);
        EngineHost.RunFrames(3);
        Assert.Equal(10f, bike.position.x);
        Assert.InRange(bike.position.z, 0f, 3f);
    }
}
