/*
 * Holds one race track's scene settings and wraps its TrackInfo, the sampled centre line built
 * from trackCurve, so other code can ask for nearest segment, progress, direction and floor hits.
 * PrepareTrackCurve builds the TrackInfo and race line, makes sure Start, End, AIPosition and
 * CheckPoint speed nodes exist, and then RebuildAnimation turns the AIPosition nodes into the
 * aiOffset and aiWidth curves that feed BuildNewApex. Init hides the curve mesh, forces that
 * rebuild, drops startPosition onto the track surface and adds normal smoothing to track
 * colliders. The layer masks, raycast helpers, the turn helper and currentTrack are static and
 * shared by every Track. Pickups are spawned in rows under a PickupRoot, one row per Pickup node.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using Meltetor;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering;
using VRacer.DataModel;

public class Track : JMonoBehaviour
{
    [Space(10)]
    [Header("General Settings")]
    public Transform startPosition;
    /// <summary>
    /// Passed with reverse and swapBandXuv into the TrackInfo constructor each time
    /// PrepareTrackInfo runs.
    /// </summary>
    public bool resampleAtRuntime;
    /// <summary>
    /// FindTrack picks the Track whose flag equals the requested direction, and the replay view
    /// lookups only accept views whose Match accepts this value.
    /// </summary>
    public bool reverse;
    public bool swapBandXuv;
    
    [Header("Ensure that Apex are not too close to the side of the road")]
    public float borderSecurity = 0.1f;
    /// <summary>
    /// One instance shared by all tracks: BuildSpeedFromGearSettings destroys the previous one
    /// before making a new one, and OnDestroy of any Track destroys it.
    /// </summary>
    private static TrackTurnHelper _turnHelper;
    /// <summary>
    /// x is the lateral gap between the two grid columns and the size of the row stagger; y is the
    /// distance between rows, as used in GetStartGridPosition.
    /// </summary>
    public Vector2 startGridSpacing = new Vector2(5f, 5f);
    
    [Space(10)]
    [Header("Track")]
    public MeshFilter trackCurve;
    public bool drawAicurves = true;
    public float bankSpeedUp;
    /// <summary>
    /// Owns the node list; when it is null, nodes returns null and PrepareTrackCurve clears aiWidth
    /// and _trackInfo.
    /// </summary>
    public TrackSpeedData speedData;
    private Transform _root;
    public PubRenderer ads;

    [HideInInspector]
    public AnimationCurve aiWidth, aiOffset;
    /// <summary>
    /// Index 0 is spawned for pickup type 1 and index 1 for type 2; replaced by the Globals list
    /// whenever Globals exists.
    /// </summary>
    public GameObject[] pickupPrefabs;
    public float pickupSpacing = 4.5f;
    private PickupRoot _pickupRoot;

    /// <summary>
    /// Walks up the parents to the topmost transform and caches it; the cache is kept for later
    /// reads, so a later reparenting is not picked up.
    /// </summary>
    protected Transform Root
    {
        get
        {
            if (_root != null) return _root;
            _root = transform;
            while (_root.parent != null)
            {
                _root = _root.parent;
            }

            return _root;
        }
    }

    public Renderer TrackHelper =>
        GetComponent<TrackRaceLine>().TrackHelper;

    /// <summary>
    /// Searches under Root, inactive objects included, falling back to the views under a
    /// TrackMaterialSwitch in the scene; returns the first RaceCam view matching the reverse flag,
    /// or null.
    /// </summary>
    public CineMachineReplayViews TrackViewsRoot
    {
        get
        {
            var all = Root.GetComponentsInChildren<CineMachineReplayViews>(true);
            if (all.Length == 0)
            {
                all = FindObjectOfType<TrackMaterialSwitch>().GetComponentsInChildren<CineMachineReplayViews>(true);
            }

            foreach (var view in all)
            {
                if (view.Type == CineMachineReplayViews.ViewType.RaceCam && view.Match(reverse))
                {
                    return view;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Same search as TrackViewsRoot, but returns the first Overview view matching the reverse
    /// flag.
    /// </summary>
    public CineMachineReplayViews OverviewRoot
    {
        get
        {
            var all = Root.GetComponentsInChildren<CineMachineReplayViews>(true);
            if (all.Length == 0)
            {
                all = FindObjectOfType<TrackMaterialSwitch>().GetComponentsInChildren<CineMachineReplayViews>(true);
            }

            foreach (var view in all)
            {
                if (view.Type == CineMachineReplayViews.ViewType.Overview && view.Match(reverse))
                {
                    return view;
                }
            }

            return null;
        }
    }

    private const string TRACK = "Track";
    private const string TRACK_BORDER = "TrackBorder";
    private const string TRACK_LIMIT = "TrackLimit";
    private const string INGAMEUI = "InGameUI";
    [SerializeField] TrackInfo _trackInfo;

    /// <summary>
    /// Resolved by name on every read; Unity's NameToLayer gives -1 when the layer name is not
    /// defined.
    /// </summary>
    public static int TrackLayer
    {
        get { return LayerMask.NameToLayer(TRACK); }
    }

    public static int TrackBorderLayer
    {
        get { return LayerMask.NameToLayer(TRACK_BORDER); }
    }

    public static int TrackLimitLayer
    {
        get { return LayerMask.NameToLayer(TRACK_LIMIT); }
    }

    public TrackInfo TrackInfo => _trackInfo;

    /// <summary>
    /// A value of zero or less means not computed yet, so the mask is built on the first read and
    /// reused afterwards.
    /// </summary>
    private static int _trackMask;
    public static int TrackMask
    {
        get
        {
            if (_trackMask <= 0)
            {
                _trackMask = 1 << LayerMask.NameToLayer(TRACK);
            }

            return _trackMask;
        }
    }

    public static int SandMask => 1 << 16;//(8+8)

    private static int _trackAndBorderMask;
    /// <summary>
    /// Adds two single-bit masks, which equals a bitwise OR while the layers differ; for example
    /// layers 8 and 9 give 256 + 512 = 768.
    /// </summary>
    public static int TrackAndBorderMask
    {
        get
        {
            if (_trackAndBorderMask <= 0)
            {
                _trackAndBorderMask = (1 << LayerMask.NameToLayer(TRACK)) +
                                      (1 << LayerMask.NameToLayer(TRACK_BORDER));
            }

            return _trackAndBorderMask;
        }
    }

    private static int _limitAndBorderMask;
    public static int LimitAndBorderMask
    {
        get
        {
            if (_limitAndBorderMask <= 0)
            {
                _limitAndBorderMask = (1 << LayerMask.NameToLayer(TRACK_LIMIT)) +
                                      (1 << LayerMask.NameToLayer(TRACK_BORDER));
            }

            return _limitAndBorderMask;
        }
    }

    /// <summary>
    /// Set only by FindTrack.
    /// </summary>
    public static Track currentTrack;

    /// <summary>
    /// Returns the first Track whose reverse flag equals the argument and stores it in
    /// currentTrack; if none matches, it logs how many were found and returns null, leaving
    /// currentTrack as it was.
    /// </summary>
    public static Track FindTrack(bool reverse)
    {
        Track[] trackObjects = FindObjectsOfType<Track>();
        foreach (Track track in trackObjects)
        {
            if (track.reverse != reverse) continue;
            currentTrack = track;
            return track;
        }

        JLogBase.Log("Can't find track for reverse=" + reverse + " found " + trackObjects.Length + " track objects",
            typeof(Track));
        return null;
    }

    Renderer _trackForMinimap;

    /// <summary>
    /// Lazily instantiates a copy of the trackCurve object and turns its renderer on, because Init
    /// turns the original's renderer off; OnDestroy destroys the copy.
    /// </summary>
    public Renderer TrackForMinimap
    {
        get
        {
            if (_trackForMinimap == null)
            {
                _trackForMinimap = Instantiate(trackCurve).gameObject.GetComponent<Renderer>();
                _trackForMinimap.enabled = true;
            }

            return _trackForMinimap;
        }
    }

    public Transform MinimapReference => trackCurve.transform;

    /// <summary>
    /// Linear scan returning the first Start node in list order, or null; it reads nodes, so it
    /// needs speedData set.
    /// </summary>
    public SpeedNode StartNode
    {
        get
        {
            foreach (var node in nodes)
            {
                if (node.type == SpeedNode.Type.Start)
                    return node;
            }

            return null;
        }
    }

    public SpeedNode EndNode
    {
        get
        {
            foreach (var node in nodes)
            {
                if (node.type == SpeedNode.Type.End)
                    return node;
            }

            return null;
        }
    }

    /// <summary>
    /// Null when there is no speedData; only PrepareTrackCurve checks for that before using the
    /// list.
    /// </summary>
    public List<SpeedNode> nodes
    {
        get
        {
            if (speedData == null)
                return null;
            return speedData.nodes;
        }
    }

    private bool _checkCollisions;

    public bool CheckCollisions
    {
        get { return _checkCollisions; }
        set { _checkCollisions = value; }
    }

    /// <summary>
    /// Builds a new list on every read, holding the segment index of each CheckPoint node in list
    /// order, not sorted by segment.
    /// </summary>
    public List<float> Checkpoints
    {
        get
        {
            var checkpoints = new List<float>();

            for (var i = 0; i < nodes.Count; i++)
                if (nodes[i].type == SpeedNode.Type.CheckPoint)
                    checkpoints.Add(nodes[i].nearestTrackSegment);

            return checkpoints;
        }
    }

    private bool _fromLeft = false;

    public void InitStartGridPosition()
    {
        // Always true in multiplayer and time trial; otherwise Random.Range(0, 1000) gives 0 to
        // 999, and an even value (about half the time) picks the left side.
        _fromLeft = Globals.GameType == GameType.MultiPlayer || Globals.IsTimeTrial || Random.Range(0, 1000) % 2 == 0;
    }

    /// <summary>
    /// Two cars per row. For index 5 with spacing (5,5) and _fromLeft true: y = 2 and x = 0.5, so
    /// the slot is 10 back along forward and 2.5 + 1.67 = 4.17 along right, because rows shift by
    /// -1/3, 0 and +1/3 of spacing.x in a three-row cycle. It reads startPosition from
    /// Globals.Track, not from this instance.
    /// </summary>
    public Vector3 GetStartGridPosition(int index)
    {
        var y = index / 2;
        var x = (index % 2 - 0.5f) * (_fromLeft ? 1 : -1);
        return (Globals.Track.startPosition.position - y * startGridSpacing.y * Globals.Track.startPosition.forward) +
               (x * startGridSpacing.x + ((y % 3) - 1) * startGridSpacing.x / 3.0f) * Globals.Track.startPosition.right;
    }

    /// <summary>
    /// Loads the pickup prefabs early and puts this object at the world origin with no rotation.
    /// </summary>
    private void Awake()
    {
        FindPickupInAssets();
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// The curve mesh is hidden and its collider disabled, then the track data is rebuilt with
    /// force. A ray cast from 5 units above startPosition over 30 units snaps it onto the first
    /// Track or TrackBorder surface and leaves it in place if nothing is hit. Smoothing components
    /// are added last.
    /// </summary>
    public void Init()
    {
        if (trackCurve != null)
        {
            if (trackCurve.GetComponent<Renderer>() != null)
            {
                trackCurve.GetComponent<Renderer>().enabled = false;
            }

            if (trackCurve.GetComponent<Collider>() != null)
            {
                trackCurve.GetComponent<Collider>().enabled = false;
            }

            PrepareTrackCurve(true);
        }

        if (ads != null)
        {
            ads.gameObject.SetActive(true);
        }

        if (Physics.Raycast(startPosition.position + 5 * startPosition.up, -startPosition.up, out var hit, 30,
            TrackAndBorderMask))
        {
            startPosition.position = hit.point;
        }

        PrepareLayers();
    }

    /// <summary>
    /// Destroys the minimap copy and also the static turn helper, which other tracks share.
    /// </summary>
    void OnDestroy()
    {
        if (_trackForMinimap != null)
            Destroy(_trackForMinimap.gameObject);
        if (_turnHelper != null)
            Destroy(_turnHelper.gameObject);
    }

    void OnDrawGizmos()
    {
        if (drawAicurves && _trackInfo != null)
        {
            _trackInfo.OnDrawGizmos();
        }
    }

    /// <summary>
    /// When no TrackInfo exists yet, it runs Init instead of drawing, so the range is only drawn on
    /// a later call.
    /// </summary>
    public void DrawRange(int start, int end, Vector3 viewPosition)
    {
        if (_trackInfo != null)
        {
            _trackInfo.DrawRange(start, end, viewPosition);
        }
        else
        {
            Init();
        }
    }

    /// <summary>
    /// Casts straight down in world space from 1000 above over 10000 units, hitting only the
    /// TrackLimit layer, so any limit collider in that vertical column counts.
    /// </summary>
    public static bool InsideTrackLimit(Vector3 pos)
    {
        return Physics.Raycast(pos + Vector3.up * 1000, Vector3.down, 10000, 1 << TrackLimitLayer);
    }

    //verticalOffset because physics raycas doesnt seems to intersect fast enough 1 frame off the track
    public static Vector3 OnFloor(Vector3 pos, Vector3 up, float verticalOffset = 0)
    {
        // Returns pos unchanged when nothing is hit; verticalOffset is added along world up, not
        // along the given up.
        if (OnFloor(pos, up, out var hit))
        {
            return hit.point + verticalOffset * Vector3.up;
        }

        return pos;
    }

    /// <summary>
    /// Falls back to world up when no surface is hit.
    /// </summary>
    public static Vector3 OnFloorNormal(Vector3 pos, Vector3 up)
    {
        if (OnFloor(pos, up, out var hit))
        {
            return hit.normal;
        }

        return Vector3.up;
    }

    /// <summary>
    /// The ray starts 5 units along up and travels 1300. Subtracting 5 measures the distance from
    /// pos, so a surface 2 units above pos is hit at 3 and reported as -2.
    /// </summary>
    public static bool OnFloor(Vector3 pos, Vector3 up, out RaycastHit hit)
    {
        var onFloor = Physics.Raycast(pos + 5 * up, -up, out hit, 1300, TrackAndBorderMask);
        if (onFloor)
        {
            hit.distance -= 5;
        }

        return onFloor;
    }

    [ContextMenu("Check Track")]
    public void CheckTrack()
    {
        Debug.Log("Checking track for required objects");
        if (trackCurve == null)
        {
            Debug.LogWarning("No trackCurve, this is mandatory to reposition the motorbike on track when needed");
        }

        var colliders = FindObjectsOfType<Collider>();
        var hasTrackCollider = false;
        var hasTrackBorderCollider = false;
        var hasTrackLimitCollider = false;
        PrepareLayers();
        foreach (var col in colliders)
        {
            hasTrackCollider |= col.gameObject.layer == TrackLayer;
            hasTrackBorderCollider |= col.gameObject.layer == TrackBorderLayer;
            hasTrackLimitCollider |= col.gameObject.layer == TrackLimitLayer;
        }

        if (!hasTrackCollider)
        {
            Debug.LogWarning("No collider with layer set to: Track");
        }

        if (!hasTrackBorderCollider)
        {
            Debug.LogWarning("No collider with layer set to: TrackBorder");
        }

        if (!hasTrackLimitCollider)
        {
            Debug.LogWarning("No collider with layer set to: TrackLimit");
        }

        if (startPosition == null)
        {
            Debug.LogWarning(
                "No start position (a frame indicating where the bike should be placed on the start line)");
        }
    }

    /// <summary>
    /// Gives every MeshCollider on the Track or TrackBorder layer exactly one
    /// PhysicsMeshWithSmoothNormals; colliders that already have one are skipped, so repeated calls
    /// add no duplicates.
    /// </summary>
    private void PrepareLayers()
    {
        var allMeshColliders = FindObjectsOfType<MeshCollider>();
        foreach (var collider in allMeshColliders)
        {
            if (collider.gameObject.layer == TrackLayer || collider.gameObject.layer == TrackBorderLayer)
            {
                if (collider.GetComponent<PhysicsMeshWithSmoothNormals>() == null)
                {
                    collider.gameObject.AddComponent<PhysicsMeshWithSmoothNormals>();
                }
            }
        }
    }

    /// <summary>
    /// The gear curve is evaluated before the race line speeds are built and the renderer
    /// refreshed, then the turn helper is replaced. Clearing listeners before each += leaves one
    /// handler per setting across repeated calls, and also drops any other listeners on those
    /// settings. The trackHelper handler goes through Globals.Track rather than this instance.
    /// </summary>
    public void BuildSpeedFromGearSettings(GearSettingsData gears)
    {
        gears.EvaluateRotationRadiusToSpeed();
        TrackRaceLine trackRaceLine = GetComponent<TrackRaceLine>();
        trackRaceLine.BuildSpeedFromGearSettings(gears);

        // Apply all bank angle to the rendered curves
        trackRaceLine.RefreshRenderer();
        if (_turnHelper != null)
            Destroy(_turnHelper.gameObject); //Remove old helper if any
        _turnHelper = Instantiate(Globals.TurnHelper);
        TrackHelper.gameObject.SetActive(JMonoSingleton<LocalSettingsManager>.Instance.Settings.trackHelper.Value);
        _turnHelper.gameObject.SetActive(JMonoSingleton<LocalSettingsManager>.Instance.Settings.turnHelper.Value);
        JMonoSingleton<LocalSettingsManager>.Instance.Settings.trackHelper.ClearEventListeners();
        JMonoSingleton<LocalSettingsManager>.Instance.Settings.trackHelper.OnValueChanged +=
            delegate(bool x) { Globals.Track.TrackHelper.gameObject.SetActive(x); };
        JMonoSingleton<LocalSettingsManager>.Instance.Settings.turnHelper.ClearEventListeners();
        JMonoSingleton<LocalSettingsManager>.Instance.Settings.turnHelper.OnValueChanged +=
            delegate(bool x) { _turnHelper.gameObject.SetActive(x); };
    }

    /// <summary>
    /// Creates a new TrackInfo on every call, adds a TrackRaceLine if there is none, computes the
    /// race line and copies the track length into speedData, which must be set.
    /// </summary>
    [ContextMenu("PrepareTrackInfo")]
    public void PrepareTrackInfo()
    {
        _trackInfo = new TrackInfo(trackCurve, reverse, swapBandXuv, resampleAtRuntime);
        TrackRaceLine trackRaceLine = GetComponent<TrackRaceLine>();
        if (trackRaceLine == null)
            trackRaceLine = gameObject.AddComponent<TrackRaceLine>();
        trackRaceLine.ComputeRaceline(_trackInfo, true);

        speedData.length = _trackInfo.Length;
    }

    /// <summary>
    /// Editor action that redoes the race line speeds and renderer from the global gear settings,
    /// leaving the TrackInfo untouched.
    /// </summary>
    [ContextMenu("RecomputeRacelineSpeed")]
    void RecomputeRacelineSpeed()
    {
        TrackRaceLine trackRaceLine = GetComponent<TrackRaceLine>();
        trackRaceLine.BuildSpeedFromGearSettings(Globals.CurrentGearSettings);
        trackRaceLine.RefreshRenderer();
    }

    [ContextMenu("PrepareTrackCurve")]
    public void PrepareTrackCurve(bool forceRebuild = false)
    {
        if (nodes == null)
        {
            aiWidth = null;
            _trackInfo = null;
            return;
        }

        if (_trackInfo != null && !forceRebuild && nodes.Count > 0)
            return;
        FindPickupInAssets();
        PrepareTrackInfo();

        if (FindNode(SpeedNode.Type.Start) == null)
        {
            var node = new SpeedNode();
            node.nearestTrackSegment = 0;
            node.position = _trackInfo.Center(0);
            node.type = SpeedNode.Type.Start;
            nodes.Add(node);
        }

        if (FindNode(SpeedNode.Type.End) == null)
        {
            var node = new SpeedNode();
            node.nearestTrackSegment = 0;
            node.position = _trackInfo.Center(0);
            node.type = SpeedNode.Type.End;
            nodes.Add(node);
        }

        if (FindNode(SpeedNode.Type.AIPosition) == null)
        {
            var node = new SpeedNode();
            node.nearestTrackSegment = 5;
            node.position = _trackInfo.Center(5);
            node.type = SpeedNode.Type.AIPosition;
            nodes.Add(node);
        }

        if (FindNode(SpeedNode.Type.CheckPoint) == null)
        {
            var node = new SpeedNode();
            node.nearestTrackSegment = _trackInfo.Count / 2;
            node.position = _trackInfo.Center(_trackInfo.Count / 2);
            node.type = SpeedNode.Type.CheckPoint;
            nodes.Add(node);
        }

        RebuildAnimation();
    }

    /// <summary>
    /// Returns the first node of that type in list order, or null.
    /// </summary>
    public SpeedNode FindNode(SpeedNode.Type type)
    {
        for (var i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].type == type)
            {
                return nodes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Negative indices wrap by adding the count, and large ones wrap by modulo; with 100 segments,
    /// nearest 2 and step -5, it gives -3, then 97.
    /// </summary>
    public Vector3 GetTrackDirection(Vector3 position, int stepForward = 0)
    {
        var index = _trackInfo.NearestTrackSegment(position) + stepForward;
        while (index < 0)
        {
            index += _trackInfo._aiData.Count;
        }

        return _trackInfo._aiData[index % _trackInfo._aiData.Count].forward;
    }

    /// <summary>
    /// The hint is passed through unchanged, with -1 by default.
    /// </summary>
    public int NearestTrackSegment(Vector3 position, int hint = -1)
    {
        return _trackInfo.NearestTrackSegment(position, hint);
    }

    /// <summary>
    /// The centre distance returned through cDist is discarded.
    /// </summary>
    public float ProgressFromStartLineInMeters(Vector3 position, int nearestTrackSegment)
    {
        return _trackInfo.ProgressFromStartLineInMeters(position, nearestTrackSegment, out float cDist);
    }

    public float NearestTrackSegmentDetailed(Vector3 position, int hint = -1)
    {
        return _trackInfo.NearestTrackSegmentDetailed(position, hint);
    }

    public float DistanceFromBorder(Vector3 position, int hint = -1)
    {
        return _trackInfo.DistanceFromBorder(position, hint);
    }

    /// <summary>
    /// Each node's segment is re-found with its old segment as the hint and its position snapped to
    /// that segment's centre, except the node at manipulatedNodeIndex, which keeps its position.
    /// Unity's AddKey rejects a second key at the same time, so two AIPosition nodes on one segment
    /// give only the first key. The apex is then rebuilt with 0.1f.
    /// </summary>
    public void RebuildAnimation(int manipulatedNodeIndex = -1)
    {
        aiWidth = new AnimationCurve();
        aiOffset = new AnimationCurve();
        for (var i = 0; i < nodes.Count; i++)
        {
            nodes[i].nearestTrackSegment = NearestTrackSegment(nodes[i].position, nodes[i].nearestTrackSegment);
            if (i != manipulatedNodeIndex)
            {
                RefreshNodePosition(nodes[i]);
            }

            if (nodes[i].type == SpeedNode.Type.AIPosition)
            {
                aiOffset.AddKey(new Keyframe(nodes[i].nearestTrackSegment, nodes[i].offset.x));
                aiWidth.AddKey(new Keyframe(nodes[i].nearestTrackSegment, nodes[i].offset.y));
            }
        }

        _trackInfo.BuildNewApex(aiWidth, aiOffset, 0.1f);
    }

    public void RefreshNodePosition(SpeedNode node)
    {
        node.position = _trackInfo.Center(node.nearestTrackSegment);
    }

    /// <summary>
    /// Clamps rather than wraps: segment 3 moved by -5 ends at 0, and nothing goes past Count - 1.
    /// </summary>
    public void MoveNode(SpeedNode node, int segment)
    {
        node.nearestTrackSegment = Mathf.Clamp(node.nearestTrackSegment + segment, 0, _trackInfo.Count - 1);
        RefreshNodePosition(node);
    }

    /// <summary>
    /// Forward steps wrap past the end; with 100 segments, segment 99 and step 1 compares centre 0
    /// with centre 99.
    /// </summary>
    public Vector3 GetDirection(SpeedNode node, int step = 1)
    {
        return (_trackInfo.Center((node.nearestTrackSegment + step) % _trackInfo.Count) -
                _trackInfo.Center(node.nearestTrackSegment)).normalized;
    }

    /// <summary>
    /// In Unity, Cross(forward, right) points up: Cross((0,0,1), (1,0,0)) = (0,1,0).
    /// </summary>
    public Vector3 GetUp(SpeedNode node)
    {
        return Vector3.Cross(GetDirection(node), GetRight(node)).normalized;
    }

    public Vector3 GetRight(SpeedNode node)
    {
        return _trackInfo.RightBorderDirection(node.nearestTrackSegment);
    }

    /// <summary>
    /// Builds a node 5 segments after the given node, wrapping at the end, but does not add it to
    /// nodes or set its segment; RebuildAnimation finds the segment once the node is in the list.
    /// </summary>
    public SpeedNode InsertNodeAfter(int nodeIndex, SpeedNode.Type type = SpeedNode.Type.AIPosition)
    {
        var index = (nodes[nodeIndex].nearestTrackSegment + 5) % _trackInfo.Count;
        return new SpeedNode()
        {
            position = _trackInfo.Center(index),
            type = type
        };
    }

    [ContextMenu("Find Prefabs For Pickups")]
    bool FindPickupInAssets()
    {
        if (Globals.Exists)
        {
            pickupPrefabs = Globals.Instance.pickupPrefabs;
        }

        int totalRequired = 2;
        if (pickupPrefabs != null && pickupPrefabs.Length == totalRequired)
        {
            bool allPrefabs = true;
            for (int i = 0; i < totalRequired; i++)
            {
                if (pickupPrefabs[i] == null)
                    allPrefabs = false;
            }

            if (allPrefabs)
                return true;
        }

        Debug.Log("Some pickups are missing");
        return false;
    }

    public void RefreshPickups(bool show, bool autoturbo = true, bool weapons = true)
    {
        if (show)
        {
            CreatePickups(autoturbo, weapons);
        }
        else
        {
            ClearPickups();
        }
    }

    /// <summary>
    /// Only a null prefab array stops it. Old pickups are cleared before the new root is made, and
    /// Pickup nodes without data get a default PickupNodeData stored on the node.
    /// </summary>
    void CreatePickups(bool autoturbo = true, bool weapons = true)
    {
        FindPickupInAssets();
        if (pickupPrefabs == null)
        {
            Debug.LogError("Can't load pickups without prefabs");
            return;
        }

        ClearPickups();
        _pickupRoot = new GameObject("_Pickups").AddComponent<PickupRoot>();
        foreach (SpeedNode node in nodes)
        {
            if (node.type == SpeedNode.Type.Pickup)
            {
                if (node.data == null)
                {
                    node.data = new PickupNodeData();
                }

                CreatePickupRow(node.data, node.position, GetDirection(node), GetUp(node), autoturbo, weapons);
            }
        }
    }

    /// <summary>
    /// Type 0 spawns nothing, type 1 uses prefab 0 when autoturbo is on, and any type of 2 or more
    /// uses prefab 1 when weapons is on. Only spawned pickups are returned, so list indices can
    /// differ from data indices. With count 3 and spacing 4.5, the offsets are -4.5, 0 and 4.5
    /// along local x.
    /// </summary>
    public List<PickupController> CreatePickupRow(PickupNodeData data, Vector3 position, Vector3 forward, Vector3 up, bool autoturbo = true, bool weapons = true)
    {
        List<PickupController> pickups = new List<PickupController>();
        for (int i = 0; i < data.count; i++)
        {
            int pickupTypeEnum = Mathf.Min((int) data.pickupType[i], 5); // compatibility between new TurbotoLance and old mapping
            if (pickupTypeEnum > 2)
                pickupTypeEnum = 2; // Everything else will now be TuboToLance

            // < 2 => Turbo
            if ((pickupTypeEnum == 1 && autoturbo) || (pickupTypeEnum == 2 && weapons))
            {
                var instance = Instantiate(pickupPrefabs[pickupTypeEnum - 1], _pickupRoot.transform).transform;
                // DontSave keeps the spawned pickups out of the saved scene.
                instance.gameObject.hideFlags = HideFlags.DontSave;
                instance.position = position;
                instance.LookAt(instance.position + forward, up);
                // After LookAt, local x lies across the road, so the row is centred on the node
                // position.
                instance.Translate((-0.5f * (data.count - 1) + i) * (data.customSpacing ? data.spacing : pickupSpacing), 0, 0, Space.Self);
              
                var localUp = OnFloorNormal(instance.position, instance.up);
                var localRight = Vector3.Cross(instance.right, localUp).normalized;

                pickups.Add(instance.GetComponent<PickupController>());
            }
        }

        return pickups;
    }

    /// <summary>
    /// Removes any PickupRoot found in the scene, not only _pickupRoot, and removes it immediately
    /// so it is gone before a new root is made. The pickup manager is only cleaned while playing.
    /// </summary>
    private void ClearPickups()
    {
        PickupRoot previousRoot = FindObjectOfType<PickupRoot>();
        if (previousRoot)
            DestroyImmediate(previousRoot.gameObject);
        if (Application.isPlaying)
            PickupManager.Instance.CleanRegisteredPickups();
    }

    /// <summary>
    /// Sets each pickup's first child to the x scale, with y halved when small; for x = 2 that
    /// gives (2,1,2) or (2,2,2).
    /// </summary>
    public void ScalePickups(bool small)
    {
        PickupRoot pickupRoot = FindObjectOfType<PickupRoot>();
        if (pickupRoot != null)
        {
            for (int i = 0; i < pickupRoot.transform.childCount; i++)
            {
                Transform vSphere = pickupRoot.transform.GetChild(i).GetChild(0 /*first child is the visual sphere*/);
                vSphere.localScale = new Vector3(1, small ? 0.5f : 1, 1) * vSphere.localScale.x;
            }
        }
    }

    /// <summary>
    /// Index follows the child order under _pickupRoot; returns null when no root was created by
    /// CreatePickups.
    /// </summary>
    public PickupController GetPickup(int index)
    {
        if (_pickupRoot == null)
            return null;
        return _pickupRoot.transform.GetChild(index).GetComponent<PickupController>();
    }
}
