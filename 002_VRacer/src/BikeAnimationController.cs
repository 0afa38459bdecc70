using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using VRacer.DataModel;

/// <summary>
/// A recorded ride (a ghost or a replay): one BikeData per fixed race frame (the race timer runs
/// at ForwardTimerManualUpdate.fixedFramePerSecond frames a second), with the rider's name, skin
/// and race time. Encode turns it into bytes for files and the server, Decode reads them back;
/// Evaluate samples it at a frame, time splits compare a player with it segment by segment.
/// </summary>
public class BikeAnimationController : IAnimationData
{
    private const uint Magic = 0x48475256; // "VRGH"
    private const byte Version = 1;

    /// <summary>
    /// Race time of the ride in seconds, set when the recording stops.
    /// </summary>
    public float raceTime;

    private readonly List<BikeData> _frames = new List<BikeData>();
    private BikeSkin _skin;
    private string _user;
    private float _playhead;
    private List<float> _splits;

    /// <summary>
    /// Fixed step scaled by the replay speed: the time that passes in the race in one fixed frame,
    /// 0 while a replay is paused.
    /// </summary>
    public static float ScaledfixedDeltaTime => Time.fixedDeltaTime * Timer.animationSpeed;

    public BikeAnimationController(BikeSkin skin)
    {
        _skin = skin;
    }

    private BikeAnimationController()
    {
    }

    public string User
    {
        get => _user;
        set => _user = value;
    }

    /// <summary>
    /// The skin the ride was recorded with; a decoded ride always has one.
    /// </summary>
    public BikeSkin Skin => _skin;

    public int TotalFrameCount => _frames.Count;

    public float RaceTime => raceTime;

    /// <summary>
    /// Frame reached by the last Evaluate(float), the playback call; Rewind puts it back to 0.
    /// </summary>
    public float CurrentFrame => _playhead;

    /// <summary>
    /// True once playback has reached the last recorded frame (or when nothing was recorded).
    /// </summary>
    public bool Finished => _frames.Count == 0 || _playhead >= _frames.Count - 1;

    /// <summary>
    /// Length of the ride in seconds of race time.
    /// </summary>
    public float Duration => _frames.Count / ForwardTimerManualUpdate.fixedFramePerSecond;

    public void Rewind()
    {
        _playhead = 0;
    }

    /// <summary>
    /// Stores the sample of a frame. A frame already recorded is overwritten; frames skipped since
    /// the last one (the timer can move by more than one) take this sample too.
    /// </summary>
    public void Record(int frame, BikeData data)
    {
        if (data == null || frame < 0)
        {
            return;
        }
        _splits = null;
        if (frame < _frames.Count)
        {
            _frames[frame] = data.Clone();
            return;
        }
        while (_frames.Count <= frame)
        {
            _frames.Add(data.Clone());
        }
    }

    /// <summary>
    /// The sample of a frame, clamped to the recorded range; null when nothing was recorded.
    /// </summary>
    public BikeData Evaluate(int frame)
    {
        if (_frames.Count == 0)
        {
            return null;
        }
        return _frames[Mathf.Clamp(frame, 0, _frames.Count - 1)].Clone();
    }

    /// <summary>
    /// Playback: the sample at a fractional frame, blended between the two frames around it
    /// (slow motion replays ask for frames between recorded ones). Moves the playhead.
    /// </summary>
    public BikeData Evaluate(float frame)
    {
        _playhead = frame;
        if (_frames.Count == 0)
        {
            return null;
        }
        if (frame <= 0)
        {
            return _frames[0].Clone();
        }
        int index = Mathf.FloorToInt(frame);
        if (index >= _frames.Count - 1)
        {
            return _frames[_frames.Count - 1].Clone();
        }
        return BikeData.Lerp(_frames[index], _frames[index + 1], frame - index);
    }

    /// <summary>
    /// Replaces the frames with the given per-frame samples.
    /// </summary>
    public void Optimize(List<BikeData> records)
    {
        _frames.Clear();
        _splits = null;
        if (records == null)
        {
            return;
        }
        foreach (BikeData record in records)
        {
            if (record != null)
            {
                _frames.Add(record.Clone());
            }
        }
    }

    #region Time splits

    /// <summary>
    /// Works out, for every track segment counted over the laps (as
    /// ProgressTracker.CurrentSegmentIncludingLap counts them), the race time at which the ride
    /// first reached it. Laps are counted as the progress tracker does: the ride starts before the
    /// start line, on lap -1 (its frames there belong to no lap), and a lap goes by when it moves
    /// from the last tenth of the track to the first tenth.
    /// </summary>
    public void ComputeTimeSplits(TrackInfo track)
    {
        _splits = new List<float>();
        if (track == null || track.Count == 0 || _frames.Count == 0)
        {
            return;
        }
        int count = track.Count;
        int lap = -1;
        int last = count - 2;
        int hint = -1;
        for (int i = 0; i < _frames.Count; i++)
        {
            int segment = track.NearestTrackSegment(_frames[i].Position, hint);
            hint = segment;
            if (segment < last && last > count * 0.9f && segment < count * 0.1f)
            {
                lap++;
            }
            else if (last < segment && segment > count * 0.9f && last < count * 0.1f)
            {
                lap--;
            }
            last = segment;
            if (lap < 0)
            {
                continue;
            }

            int including = lap * count + segment;
            float time = i / ForwardTimerManualUpdate.fixedFramePerSecond;
            while (_splits.Count <= including)
            {
                _splits.Add(time);
            }
        }
    }

    /// <summary>
    /// Difference between the given race time and the time the ride reached the segment: positive
    /// when the one asking is behind. 0 when the ride has no time for it.
    /// </summary>
    public float GetTimeSplit(float time, int segmentIncludingLap)
    {
        EnsureSplits();
        if (_splits == null || _splits.Count == 0 || segmentIncludingLap < 0)
        {
            return 0;
        }
        if (segmentIncludingLap >= _splits.Count)
        {
            return time - (raceTime > 0 ? raceTime : _splits[_splits.Count - 1]);
        }
        return time - _splits[segmentIncludingLap];
    }

    /// <summary>
    /// Race time at which the ride got a given percentage (0 to 100) of the way through a segment
    /// counted over the laps: 100 in the lap's last segment is the time of the lap.
    /// </summary>
    public float GetTimeFromProgress(float progress, int segmentIncludingLap)
    {
        EnsureSplits();
        if (_splits == null || _splits.Count == 0)
        {
            return 0;
        }
        int a = Mathf.Clamp(segmentIncludingLap, 0, _splits.Count - 1);
        float end = a + 1 < _splits.Count ? _splits[a + 1] : (raceTime > 0 ? Mathf.Max(raceTime, _splits[a]) : _splits[a]);
        return Mathf.Lerp(_splits[a], end, Mathf.Clamp01(progress / 100f));
    }

    private void EnsureSplits()
    {
        if (_splits == null && Globals.Track != null && Globals.Track.TrackInfo != null)
        {
            ComputeTimeSplits(Globals.Track.TrackInfo);
        }
    }

    #endregion

    #region Encoding

    /// <summary>
    /// Hands the encoded ride to the callback, at once (callers write it right after the call).
    /// The player's ride is encoded at the finish, before the end of its recording stamps its race
    /// time: it gets the player's final time.
    /// </summary>
    public void Encode(Action<byte[]> callback)
    {
        if (raceTime <= 0)
        {
            raceTime = JMonoSingleton<TimeManager>.Instance.FinalTime;
        }
        byte[] data = EncodeToByteArray();
        if (callback != null)
        {
            callback(data);
        }
    }

    /// <summary>
    /// Format: "VRGH", a version byte, then gzip of: user, race time, skin (Serialize2 text), the
    /// frame count and per frame five floats (inputs, speed, bank), the position and rotation.
    /// </summary>
    public byte[] EncodeToByteArray()
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (BinaryWriter header = new BinaryWriter(output, Encoding.UTF8, true))
            {
                header.Write(Magic);
                header.Write(Version);
            }
            using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal, true))
            using (BinaryWriter writer = new BinaryWriter(zip, Encoding.UTF8))
            {
                WriteString(writer, _user);
                writer.Write(raceTime);
                WriteString(writer, _skin != null ? _skin.Serialize2() : null);
                writer.Write(_frames.Count);
                foreach (BikeData f in _frames)
                {
                    writer.Write(f.sideLeaningInput);
                    writer.Write(f.forwardLeaningInput);
                    writer.Write(f.speed);
                    writer.Write(f.bankInput);
                    writer.Write(f.bankAmount);
                    Vector3 p = f.Position;
                    writer.Write(p.x);
                    writer.Write(p.y);
                    writer.Write(p.z);
                    Quaternion q = f.Rotation;
                    writer.Write(q.x);
                    writer.Write(q.y);
                    writer.Write(q.z);
                    writer.Write(q.w);
                }
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// Reads what Encode wrote. Null or empty data gives null; data of another kind throws an
    /// InvalidDataException.
    /// </summary>
    public static BikeAnimationController Decode(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return null;
        }
        using (MemoryStream input = new MemoryStream(data))
        {
            using (BinaryReader header = new BinaryReader(input, Encoding.UTF8, true))
            {
                if (data.Length < 5 || header.ReadUInt32() != Magic)
                {
                    throw new InvalidDataException("Not a recorded ride");
                }
                byte version = header.ReadByte();
                if (version != Version)
                {
                    throw new InvalidDataException("Unknown recorded ride version " + version);
                }
            }
            try
            {
                using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
                using (BinaryReader reader = new BinaryReader(zip, Encoding.UTF8))
                {
                    BikeAnimationController anim = new BikeAnimationController();
                    anim._user = ReadString(reader);
                    anim.raceTime = reader.ReadSingle();
                    string skin = ReadString(reader);
                    anim._skin = new BikeSkin();
                    if (skin != null)
                    {
                        anim._skin.Deserialize2(skin);
                    }
                    int count = reader.ReadInt32();
                    if (count < 0)
                    {
                        throw new InvalidDataException("Bad frame count " + count);
                    }
                    for (int i = 0; i < count; i++)
                    {
                        float side = reader.ReadSingle();
                        float forward = reader.ReadSingle();
                        float speed = reader.ReadSingle();
                        float bankInput = reader.ReadSingle();
                        float bankAmount = reader.ReadSingle();
                        Vector3 p = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        Quaternion q = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        anim._frames.Add(new BikeData(side, forward, speed, bankInput, bankAmount, p, q));
                    }
                    return anim;
                }
            }
            catch (EndOfStreamException e)
            {
                throw new InvalidDataException("Truncated recorded ride", e);
            }
        }
    }

    private static void WriteString(BinaryWriter writer, string value)
    {
        writer.Write(value != null);
        if (value != null)
        {
            writer.Write(value);
        }
    }

    private static string ReadString(BinaryReader reader)
    {
        return reader.ReadBoolean() ? reader.ReadString() : null;
    }

    #endregion
}
