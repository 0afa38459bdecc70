using System;
using UnityEngine;
using VRacer.DataModel;
using Object = UnityEngine.Object;

/// <summary>
/// A rider of a race: the player, an AI, a ghost or replay, or a remote player. It holds the bike
/// it drives (the main bike for the player, a bike spawned from a template for the others), its
/// id, rank, skin and name, the ride it plays back (Replay) and the ride recorded of it in this
/// race (RecordAnim).
/// </summary>
[Serializable]
public class Opponent : IDisposable
{
    /// <summary>
    /// How a rider's race ends: crossing the finish line (the player keeps its speed), aborting
    /// in the race (the bike is slowed down to a stop), or at once (the engine is cut).
    /// </summary>
    public enum EndOfRaceMode
    {
        CrossFinishLine,
        AbortInRace,
        Instant
    }

    public BikeEngine bike;
    public int playerdID;
    public int rankInRace;
    public BikeSkin skin;
    public BikeEngine.BikeType type;
    public PlayerData data = new PlayerData();

    /// <summary>
    /// Pose the bike is spawned with.
    /// </summary>
    public Vector3 startPosition;
    public Quaternion startRotation = Quaternion.identity;

    [NonSerialized]
    private BikeAnimationController _replay;
    [NonSerialized]
    private BikeAnimationController _recordAnim;
    private bool _useLocalMark;
    private bool _spawned;

    public Opponent()
    {
    }

    /// <summary>
    /// A rider that plays back the given ride (null for an AI), spawned at the given pose. With
    /// useLocalMark the bike is marked as the local player's own ghost (BikeFade.selfGhost).
    /// </summary>
    public Opponent(string name, bool useLocalMark, BikeAnimationController replay, Vector3 position, Quaternion rotation)
    {
        data.name = name;
        _useLocalMark = useLocalMark;
        _replay = replay;
        startPosition = position;
        startRotation = rotation;
    }

    public string name => data != null ? data.name : null;

    /// <summary>
    /// The ride this rider plays back.
    /// </summary>
    public BikeAnimationController Replay => _replay;

    /// <summary>
    /// The ride recorded of this rider in the current race, null when not recording.
    /// </summary>
    public BikeAnimationController RecordAnim
    {
        get => _recordAnim;
        set => _recordAnim = value;
    }

    /// <summary>
    /// The ride to keep of this rider: the one it plays back, else the one recorded of it.
    /// </summary>
    public BikeAnimationController ReplayAnim => _replay != null ? _replay : _recordAnim;

    /// <summary>
    /// Length in seconds of the ride this rider shows.
    /// </summary>
    public float AnimationLength => ReplayAnim != null ? ReplayAnim.Duration : 0;

    /// <summary>
    /// True once the played back ride has reached its last frame.
    /// </summary>
    public bool EndOfAnimation => _replay != null && _replay.Finished;

    /// <summary>
    /// Makes this rider's bike from the template at the start pose, names it, gives its fade the
    /// skin to build (BikeFade builds it in its Start) and shows it.
    /// </summary>
    public void Spawn(BikeEngine template)
    {
        if (template == null)
        {
            return;
        }
        bike = Object.Instantiate(template, startPosition, startRotation);
        _spawned = true;
        if (!string.IsNullOrEmpty(name))
        {
            bike.gameObject.name = name;
        }
        bike.gameObject.SetActive(true);

        BikeFade fade = bike.GetComponent<BikeFade>();
        if (fade != null)
        {
            fade.playerName = name;
            fade.selfGhost = _useLocalMark;
            if (skin != null)
            {
                fade.skin = skin;
            }
        }

        bike.ShowModel(true);
        bike.PostTeleport();
    }

    /// <summary>
    /// Puts the played back ride to its start, and the bike on its first frame.
    /// </summary>
    public void Rewind()
    {
        if (_replay == null)
        {
            return;
        }
        _replay.Rewind();
        if (bike != null)
        {
            BikeData first = _replay.Evaluate(0);
            if (first != null)
            {
                bike.RecordedData = first;
            }
            bike.PostTeleport();
        }
    }

    public void EndOfRace(EndOfRaceMode mode)
    {
        if (bike != null)
        {
            bike.EndOfRace(mode);
        }
    }

    /// <summary>
    /// Samples the race line for the AI: the point of the given lane (apex) on the track segment
    /// the bike is on, and the one offsetForward segments further. sampleProgress is the progress
    /// found last time (in segments), used as the search hint; the new one is handed back. False
    /// when there is no track to sample.
    /// </summary>
    public bool GetAIHelper(float sampleProgress, float offsetForward, out float lastSampleProgress, BikeData nearest, BikeData nearestWithOffset, int apex)
    {
        lastSampleProgress = sampleProgress;
        if (bike == null || Globals.Track == null)
        {
            return false;
        }
        TrackInfo info = Globals.Track.TrackInfo;
        if (info == null || info.Count == 0)
        {
            return false;
        }
        float progress = info.NearestTrackSegmentDetailed(bike.transform.position, Mathf.Max(0, Mathf.FloorToInt(sampleProgress)));
        lastSampleProgress = progress;
        int segment = Mathf.FloorToInt(progress);
        int lane = Mathf.Clamp(apex, 0, AiData.apexCount - 1);
        info.GetAIHelper(segment, lane, nearest);
        info.GetAIHelper(segment + Mathf.Max(1, Mathf.RoundToInt(offsetForward)), lane, nearestWithOffset);
        return true;
    }

    /// <summary>
    /// Gizmos: the path of the played back ride; with simulation the path recorded in this race
    /// too, with showReplayPosition a box where the played back ride is now.
    /// </summary>
    public void DrawDebug(bool simulation = false, bool showReplayPosition = false)
    {
        Gizmos.matrix = Matrix4x4.identity;
        if (_replay != null)
        {
            Gizmos.color = Color.cyan;
            DrawPath(_replay);
        }
        if (simulation && _recordAnim != null)
        {
            Gizmos.color = Color.yellow;
            DrawPath(_recordAnim);
        }
        if (showReplayPosition && _replay != null && _replay.TotalFrameCount > 0)
        {
            BikeData now = _replay.Evaluate(Mathf.FloorToInt(_replay.CurrentFrame));
            Gizmos.color = Color.magenta;
            Gizmos.matrix = Matrix4x4.TRS(now.Position, now.Rotation, Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(0.8f, 1f, 2f));
            Gizmos.matrix = Matrix4x4.identity;
        }
    }

    private static void DrawPath(BikeAnimationController anim)
    {
        int count = anim.TotalFrameCount;
        int step = Mathf.Max(1, count / 500);
        for (int i = step; i < count; i += step)
        {
            Gizmos.DrawLine(anim.Evaluate(i - step).Position, anim.Evaluate(i).Position);
        }
    }

    /// <summary>
    /// Removes the bike this rider spawned; the main bike is never removed.
    /// </summary>
    public void Dispose()
    {
        if (_spawned && bike != null)
        {
            Object.Destroy(bike.gameObject);
        }
        _spawned = false;
        bike = null;
    }
}
