/*
 * Singleton that keeps custom tracks by id, saves and loads the user's tracks as JSON files in the
 * persistent data folder, builds one playable track at a time, makes minimap previews and queued
 * thumbnails, and answers GlobalRange and CompositeRoot as their track sequence. Build,
 * PreviewTrack and thumbnail rendering set _currentSkinIndex from the track they load, which picks
 * the skin for profile lookups; positions along the track use the list passed to SetSegments.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VRacer.TrackEditor;

public class CustomTrackManager : JMonoSingleton<CustomTrackManager>, ITrackSequence
{
    /// <summary>
    /// Every known track by id; building, previews and thumbnails look tracks up here.
    /// </summary>
    private Dictionary<string, CustomTrackFormat> _tracks = new Dictionary<string, CustomTrackFormat>();
    /// <summary>
    /// File paths in the same order as the list last returned by GetUserTracksFromDisk, so index i
    /// names the file of track i; saving, renaming and deleting depend on that.
    /// </summary>
    private List<string> _userTrackFiles = new List<string>();
    private Queue<ThumbnailRequest> _thumbnailQueue = new Queue<ThumbnailRequest>();

    public CustomTrackSkinList skins;

    public List<GlobalRange> sideRangeLibrary
    {
        get { return CustomTrackSkin.sideRangeLibrary; }
    }

    public List<GlobalRange> centerRangeLibrary
    {
        get { return CustomTrackSkin.centerRangeLibrary; }
    }

    public List<CustomTrackSkin.Prop> propsLibrary
    {
        get { return CustomTrackSkin.propsLibrary; }
    }

    /// <summary>
    /// Refreshes the cached skin, yet the counts come from CustomTrackSkin's static libraries: the
    /// center library for the Center side, the side library for any other value.
    /// </summary>
    public int TrackBorderFurnitureCount(int side)
    {
        if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
        {
            _currentSkin = skins.GetSkin(_currentSkinIndex);
        }
        if (side == (int) CompositeRoot.Sides.Center)
            return centerRangeLibrary.Count;
        else
            return sideRangeLibrary.Count;
    }

    public int TrackProfileCount
    {
        get
        {
            if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
            {
                _currentSkin = skins.GetSkin(_currentSkinIndex);
            }

            return _currentSkin.profile.trackProfiles.Count;
        }
    }

    public TrackEditorProfile.Profile GetTrackProfile(int profileIndex)
    {
        if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
        {
            _currentSkin = skins.GetSkin(_currentSkinIndex);
        }

        // An index past the end is clamped to the last profile: index 5 with 3 profiles returns
        // profile 2.
        return _currentSkin.profile.trackProfiles[Mathf.Min(profileIndex, _currentSkin.profile.trackProfiles.Count - 1)];
    }

    public TrackEditorProfile.Profile GetBorderProfile(int profileIndex)
    {
        if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
        {
            _currentSkin = skins.GetSkin(_currentSkinIndex);
        }

        return _currentSkin.profile.borderProfiles[Mathf.Min(profileIndex, _currentSkin.profile.borderProfiles.Count - 1)];
    }

    public GameObject GetStartLine()
    {
        if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
        {
            _currentSkin = skins.GetSkin(_currentSkinIndex);
        }

        return _currentSkin.startLine;
    }

    protected CustomTrackSkin CustomTrackSkin
    {
        get
        {
            if (_currentSkin == null || _currentSkin.id != _currentSkinIndex)
            {
                _currentSkin = skins.GetSkin(_currentSkinIndex);
            }
            return _currentSkin;
        }
    }

    /// <summary>
    /// Cache of skins.GetSkin(_currentSkinIndex); each accessor above fetches it again when it is
    /// null or its id no longer matches the index.
    /// </summary>
    private CustomTrackSkin _currentSkin;
    private int _currentSkinIndex;

    protected string UserTracksFolderPath { get { return Application.persistentDataPath + "/CustomTrack/"; } }
    
    public Camera trackPreviewCamera;

    public TrackEditorSettings settings;
    /// <summary>
    /// Registers this manager as the sequence GlobalRange and CompositeRoot query, and swaps
    /// settings for an instantiated copy so changes at run time stay off the assigned object.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        GlobalRange.trackSequence = this;
        CompositeRoot.trackSequence = this;
        settings = Instantiate(settings);
    }

    private void Update()
    {
        RenderThumbnail();
    }

    /// <summary>
    /// Takes the first unused number N for customTrack_&lt;name&gt;_N.json, writes a default
    /// four-straight track there and returns its index in the reloaded list, or 0 if it is not
    /// found; with files _1 and _2 present, N is 3 and the track is named Track_3.
    /// </summary>
    public int CreateNewUserTrackOnDisk()
    {
        string path = UserTracksFolderPath + "customTrack_$_*.json".Replace("$", Globals.Profile.CleanedName);

        int index = 1;
        while (File.Exists(path.Replace("*", index.ToString())))
        {
            ++index;
        }

        CustomTrackFormat c = new CustomTrackFormat();

        Straight s = new Straight();
        s.Init();
        s.data.length = 150;
        c.Segments.Add(s);

        s = new Straight();
        s.Init();
        s.data.length = 600;
        s.extraData.angle = -180;
        c.Segments.Add(s);

        s = new Straight();
        s.Init();
        s.data.length = 170;
        c.Segments.Add(s);

        s = new Straight();
        s.Init();
        s.data.length = 600;
        s.extraData.angle = -180;
        c.Segments.Add(s);

        c.author = Globals.Profile.userId;
        c.name = "Track_" + index;
        c.InitId();
        c.PrepareSave();

        File.WriteAllText(path.Replace("*", index.ToString()), JsonConvert.SerializeObject(c));

        var userTracks = GetUserTracksFromDisk();
        for (int i = 0; i < userTracks.Count; ++i)
        {
            if (userTracks[i].id == c.id)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Creates the folder if missing and parses each .json file, skipping those FromJSON returns
    /// null for; each track also replaces any _tracks entry with its id, and the returned list and
    /// _userTrackFiles are rebuilt together, aligned by index.
    /// </summary>
    public List<CustomTrackFormat> GetUserTracksFromDisk()
    {
        if (!Directory.Exists(UserTracksFolderPath))
        {
            Directory.CreateDirectory(UserTracksFolderPath);
        }

        var files = Directory.GetFiles(UserTracksFolderPath);
        List<CustomTrackFormat> userTracks = new List<CustomTrackFormat>();
        _userTrackFiles.Clear();

        foreach (var t in files)
        {
            if (t.EndsWith(".json"))
            {
                CustomTrackFormat c = CustomTrackFormat.FromJSON(File.ReadAllText(t));

                if (c != null)
                {
                    // Id "0" is what this class treats as no track (see Unbuild and PreviewTrack),
                    // so such a file gets a new id and is written back.
                    if (c.id == "0")
                    {
                        c.InitId();
                        File.WriteAllText(t, c.ToJSON());
                    }

                    _userTrackFiles.Add(t);
                    userTracks.Add(c);
                    _tracks[c.id] = c;
                }
            }
        }

        return userTracks;
    }

    /// <summary>
    /// Keeps an existing entry with the same id, whereas AddSerializedTrack and TestTrack replace
    /// it.
    /// </summary>
    public void AddToAvailableCustomTrack(CustomTrackDesc trackDesc)
    {
        if (!_tracks.ContainsKey(trackDesc._id))
        {
            _tracks[trackDesc._id] = trackDesc.CustomTrackFormat;
        }
    }

    /// <summary>
    /// Rescans the folder and overwrites each file whose track has c's id; when none matches,
    /// nothing is written.
    /// </summary>
    public void SaveUserTrackToDisk(CustomTrackFormat c)
    {
        var userTracks = GetUserTracksFromDisk();

        for (int i = 0; i < userTracks.Count; ++i)
        {
            if (userTracks[i].id == c.id)
            {
                File.WriteAllText(_userTrackFiles[i], c.ToJSON());
            }
        }
    }

    /// <summary>
    /// c.id becomes newId at the first file holding its current id; from then on the loop compares
    /// files against newId.
    /// </summary>
    public void UpdateUserTrackIdToDisk(CustomTrackFormat c, string newId)
    {
        var userTracks = GetUserTracksFromDisk();

        for (int i = 0; i < userTracks.Count; ++i)
        {
            if (userTracks[i].id == c.id)
            {
                c.id = newId;
                File.WriteAllText(_userTrackFiles[i], c.ToJSON());
            }
        }
    }

    public void DeleteUserTrackFromDisk(CustomTrackFormat c)
    {
        var userTracks = GetUserTracksFromDisk();

        for (int i = 0; i < userTracks.Count; ++i)
        {
            if (userTracks[i].id == c.id)
            {
                File.Delete(_userTrackFiles[i]);
            }
        }
    }

    public string GetSerializedTrack(string id)
    {
        return _tracks[id].Serialize();
    }

    public void AddSerializedTrack(string s)
    {
        CustomTrackFormat t = CustomTrackFormat.Deserialize(s);
        _tracks[t.id] = t;
    }

    public void TestTrack(CustomTrackFormat track)
    {
        _tracks[track.id] = track;
    }

    private CustomTrackRoot _builtTrackRoot;
    private string _builtTrackId;
    public float furnitureWallColliderSpacing = 5;
    public float FurnitureWallColliderSpacing { get { return furnitureWallColliderSpacing; } }
    public float TrackHeight { get { return settings.trackHeight; } }
    public static float colliderSpacing = 5f;
    public static float rendererSpacing = 5f;

    /// <summary>
    /// The skin index comes from the track after Load and before Build, so skin lookups made while
    /// building use that track's skin.
    /// </summary>
    public CustomTrackRoot Build(string id) {
		Unbuild();
		_builtTrackRoot = new GameObject("CustomTrack").AddComponent<CustomTrackRoot>();
		_builtTrackId = id;
		_builtTrackRoot.Load(_tracks[id]);
        _currentSkinIndex = _tracks[id].skin;
        _builtTrackRoot.Build();
        return _builtTrackRoot;
	}

    public void SetSegments(List<CustomSegmentBase> list)
    {
        _segments = list;
    }

	public void Unbuild() {
		_builtTrackId = "0";
		if(_builtTrackRoot != null) {
			Destroy(_builtTrackRoot.gameObject);
		}
		_builtTrackRoot = null;
	}
	
	/// <summary>
	/// Clears the parent's first child before any check, so an old preview goes even when false is
	/// returned; only a minimap is made, placed under parent with an identity local transform.
	/// </summary>
	public bool PreviewTrack(string id, Transform parent) {
		if (parent.childCount > 0)
			Destroy (parent.GetChild (0).gameObject);
		if (id == "0")
			return false;
		if (!_tracks.ContainsKey (id))
			return false;
        CustomTrackRoot trackRoot = new GameObject("CustomTrackPreview").AddComponent<CustomTrackRoot>();
        _currentSkinIndex = _tracks[id].skin;
        trackRoot.Load (_tracks[id]);
        trackRoot.CreateMinimap(settings.trackPreviewMaterial, true);
        trackRoot.transform.SetParent(parent);
        trackRoot.transform.localPosition = Vector3.zero;
        trackRoot.transform.localRotation = Quaternion.identity;
        trackRoot.transform.localScale = Vector3.one;
        return true;
	}

    private class ThumbnailRequest
    {
        public RawImage img;
        public CustomTrackFormat track;
    }

    public void RenderCustomTrackThumbnail(string id, RawImage requester)
    {
        if (id == "0")
            return;
        if (!_tracks.ContainsKey(id))
            return;
        RenderCustomTrackThumbnail(_tracks[id], requester);
    }

    public void RenderCustomTrackThumbnail(CustomTrackFormat track, RawImage requester)
    {
        _thumbnailQueue.Enqueue(new ThumbnailRequest { img = requester, track = track });
    }

    /// <summary>
    /// Renders at most one request per call: requests with a null image are dropped until one with
    /// an image is found, rendered, and the call ends, leaving the rest for later frames. The
    /// minimap is centred on the world origin by its renderers' bounds and shot into a new 512x256
    /// texture.
    /// </summary>
    private void RenderThumbnail()
    {
        while(_thumbnailQueue.Count > 0)
        {
            var req = _thumbnailQueue.Dequeue();
            if(req.img != null)
            {
                CustomTrackRoot trackRoot = new GameObject("CustomTrackPreview").AddComponent<CustomTrackRoot>();
                _currentSkinIndex = req.track.skin;
                trackRoot.Load(req.track);
                trackRoot.CreateMinimap(settings.trackThumbnailMaterial, false);
                trackRoot.transform.SetParent(null);
                trackRoot.transform.localPosition = Vector3.zero;
                trackRoot.transform.localRotation = Quaternion.identity;
                trackRoot.transform.localScale = Vector3.one;

                Renderer[] allRenderers = trackRoot.GetComponentsInChildren<Renderer>();
                // Bounds start from the first renderer rather than the default empty bounds, which
                // would pull the world origin into the box.
                Bounds bounds = new Bounds();

                for(int i = 0; i < allRenderers.Length; ++i)
                {
                    if(i == 0)
                    {
                        bounds = allRenderers[0].bounds;
                    }
                    else
                    {
                        bounds.Encapsulate(allRenderers[i].bounds);
                    }
                }


                trackRoot.transform.Translate(-bounds.center, Space.World);
                // The camera backs off by the bounds' diagonal: a size of (300, 10, 400) gives
                // about 500.1, so it sits at local (0, 0, -500.1).
                trackPreviewCamera.transform.localPosition = -bounds.size.magnitude * Vector3.forward;

                RenderTexture rt = new RenderTexture(512, 256, 24);
                trackPreviewCamera.targetTexture = rt;
                trackPreviewCamera.Render();
                trackPreviewCamera.targetTexture = null;

                // Destroy takes effect only at the end of the frame, so the object is hidden first
                // to keep it out of any other rendering this frame.
                trackRoot.gameObject.SetActive(false);
                Destroy(trackRoot.gameObject);

                req.img.texture = rt;
                req.img.gameObject.SetActive(true);

                return;
            }
        }
    }

	public List<CustomSegmentBase> Segments
	{
		get { return _segments; }
	}

	public float Length
	{
        get
        {
            float l = 0;
            for(int i = 0; i < _segments.Count; ++i)
            {
                l += _segments[i].Length;
            }
            return l;
        }
	}
	
	List<CustomSegmentBase> _segments = new List<CustomSegmentBase>();

    /// <summary>
    /// Places offset in the segment's right, up and forward axes at distance t, optionally forces
    /// the height, then adds worldUpOffset in a frame of world up and level forward. A t within
    /// 0.05 of Length wraps to 0: with Length 1000, t = 999.97 gives the start.
    /// </summary>
    public Vector3 WorldPosition(float t, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight = false, float height = 0, float side = 2)
    {
        if (Mathf.Abs(t - Length) < 0.05f)
        {
            t = 0;
        }
        float f;
        CustomSegmentBase seg = FindSegment(t, out f);
        Vector3 position = seg.WorldPosition(f, side);
        Vector3 forward = seg.WorldForward(f, 0.5f);
        Vector3 up = seg.WorldUp(f, 0.5f);
        Vector3 right = seg.WorldRight(f);
        Vector3 res = position + forward * offset.z + up * offset.y + right * offset.x;
        if(absoluteHeight)
            res = new Vector3(res.x, height, res.z);

        up = Vector3.up;
        // For forward (0, 0, 1), right becomes (1, 0, 0) and the level forward comes out as (0, 0,
        // 1) again.
        right = -Vector3.Cross(forward, Vector3.up).normalized;
        forward = Vector3.Cross(right, Vector3.up).normalized;
        return res + forward * worldUpOffset.z + up * worldUpOffset.y + right * worldUpOffset.x;
    }

    public Vector3 WorldPosition(float t, Vector3 offset, float side = 2)
    {
        float f;
        var seg = FindSegment(t, out f);
        return seg.WorldMatrix(f, side).MultiplyPoint3x4(offset);
    }

    public void PositionAndOrientationFromBuiltTrack(Transform tr, float t, Vector3 offset, bool worldUp = false, bool absoluteHeight = false, float height = 0, float side = 2)
    {
        Debug.LogError("obsolete");
    }

    /// <summary>
    /// Returns the first segment whose end reaches length and the fraction f into it: with lengths
    /// 150, 600, 170, length 400 gives the second segment and f = 250 / 600 ≈ 0.417. Past the total
    /// it returns the last segment with f = 1.
    /// </summary>
    public CustomSegmentBase FindSegment(float length, out float f)
    {
        float d = 0f;

        for (int i = 0; i < _segments.Count; ++i)
        {
            if (d + _segments[i].Length >= length)
            {
                f = (length - d) / _segments[i].Length;
                return _segments[i];
            }
            d += _segments[i].Length;
        }

        f = 1f;
        return _segments[_segments.Count - 1];
    }

    /// <summary>
    /// Distance from the start to fraction f of segment: for the second of lengths 150, 600 and f =
    /// 0.5 it is 150 + 300 = 450. A null segment gives the full Length, and a segment not in the
    /// list gives 0.
    /// </summary>
    public float LengthFromStart(CustomSegmentBase segment, float f = 0)
    {
        float length = 0;
        if(segment == null)
        {
            return Length;
        }
        for (int i = 0; i < _segments.Count; ++i)
        {
            if (_segments[i] != segment)
            {
                length += _segments[i].Length;
            }
            else
            {
                length += _segments[i].Length * f;
                return length;
            }
        }
        return 0;
    }

    [ContextMenu("DebugTracks")]
    void DebugTracks()
    {
        foreach(var t in _tracks.Values)
        {
            Debug.Log(t);
        }
    }
}
