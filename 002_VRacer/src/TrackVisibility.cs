/*
 * Treats the first splitCount + 1 children as section roots and keeps only one active, chosen each
 * LateUpdate from the track segment nearest the camera. When splitCount is 1 the track is not
 * split and every child stays active. RefreshMode switches between these visibility meshes and the
 * scene's own renderers, caching both sets on first use. Start then enables the notes child at
 * index splitCount + 1 and assigns lightmap data.
 */
using Meltetor.StateMachines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR.Management;
using VRacer.DataModel;

public class TrackVisibility : JMonoBehaviour, IStateListener
{
    public float height = 4f;
    public List<Shader> shadersWithoutLightmaps = new List<Shader>();
    /// <summary>
    /// Number of track ranges; children 0 to splitCount are section roots, and 1 means the track is
    /// not split.
    /// </summary>
    public int splitCount = 2;
    public bool autoUpdate = true;

    [Header("Settings")]
    public MeshFilter band;
    public bool swapUv;
    public Transform overrideCamera;


    List<Vector3> _debugPositions = new List<Vector3>();
    [System.Serializable]
    public class DebugInfo
    {
        public int startPositionIndex;
        public int endPositionIndex;

        public int startTrackInfoIndex;
        public int endTrackInfoIndex;
    }
    List<DebugInfo> _debugInfos = new List<DebugInfo>();

    /// <summary>
    /// Currently active section; -1 means none has been applied, which forces the next Refresh to
    /// toggle the children.
    /// </summary>
    int _index = -1;
    /// <summary>
    /// Nearest segment found last time, passed back to NearestTrackSegment as a hint.
    /// </summary>
    int _hint = -1;

    [Header("Debug")]
    public GameObject scene;

    public int extension;
    public List<List<Vector3>> viewPositions;

    [Header("Debug")]
    [SerializeField] Mode _mode;
    public Mode CurrentMode
    {
        get => _mode;
        set
        {
            _mode = value;
            RefreshMode();
        }
    }

    /// <summary>
    /// Kept index-aligned with _transparentLightmapOffset by AddLightmappedTransparentObject; Start
    /// pairs the two lists by index.
    /// </summary>
    [SerializeField] List<Renderer> _transparentLightmapped = new List<Renderer>();
    [SerializeField] List<Vector4> _transparentLightmapOffset = new List<Vector4>();

    private TrackInfo _trackInfo;
    /// <summary>
    /// Built lazily from the band mesh on first read, unless Prepare has already supplied one.
    /// </summary>
    public TrackInfo TrackInfo
    {
        get
        {
            if (_trackInfo == null)
            {
                _trackInfo = new TrackInfo(band, false, swapUv, true);
            }

            return _trackInfo;
        }
    }

    [ContextMenu("Prepare")]
    public void Prepare(TrackInfo ti, int splitCount, int extension)
    {
        _trackInfo = ti;
        this.splitCount = splitCount;
        this.extension = extension;
    }

    public List<Renderer> GetRenderersByMaterial(Material material)
    {
        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>(true);

        List<Renderer> found = new List<Renderer>();
        foreach (var renderer in renderers)
        {
            if (renderer.sharedMaterial == material)
                found.Add(renderer);   
        }

        return found;
    }

    void Awake()
    {
        // Setting CurrentMode runs RefreshMode, which builds the renderer caches before Start uses
        // them.
        if (Application.isPlaying)
        {
            CurrentMode = Mode.All;
        }

        // For an unsplit track, child 0's renderers cast two-sided shadows, and a trailing
        // _Shadows object under child 1 is destroyed.
        if (splitCount == 1)
        {
            if (transform.childCount > 0)
            {
                var section = transform.GetChild(0);
                for (int i = 0; i < section.childCount; i++)
                {
                    section.GetChild(i).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.TwoSided;
                }

                section = transform.GetChild(1);
                var shadow = section.GetChild(section.childCount - 1);
                if (shadow.name == "_Shadows")
                {
                    Destroy(shadow.gameObject);
                }
            }
        }
    }

    public void RefreshMode()
    {
        if (scene == null)
        {
            return;
        }

        // The caches are built once. Visibility renderers come from children 0 to splitCount,
        // including inactive ones. Scene renderers are kept only if enabled at that moment, so
        // renderers already disabled in the scene are never switched on by later mode changes.
        if (_visibilityRenderers == null)
        {
            List<Renderer> renderers = new List<Renderer>();
            for (int i = 0; i <= splitCount; i++)
            {
                if (transform.childCount > i)
                {
                    Transform child = transform.GetChild(i);
                    renderers.AddRange(child.GetComponentsInChildren<Renderer>(true));
                }
            }
            _visibilityRenderers = renderers.ToArray();

            renderers.Clear();
            _sceneRenderers = scene.GetComponentsInChildren<Renderer>();
            foreach (var sceneRenderer in _sceneRenderers)
            {
                if (sceneRenderer.enabled)
                {
                    renderers.Add(sceneRenderer);
                }
            }
            _sceneRenderers = renderers.ToArray();
        }

        foreach (var visibilityRenderer in _visibilityRenderers)
        {
            if (visibilityRenderer.name.StartsWith("Depth"))
            {
                visibilityRenderer.gameObject.layer = 13;
            }
        }

        // All hides the scene renderers and shows every visibility object. DepthOnly shows the
        // scene plus only the Depth-named objects. None shows the scene and deactivates every
        // visibility object.
        foreach (var sceneRenderer in _sceneRenderers)
        {
            sceneRenderer.enabled = CurrentMode != Mode.All;
        }

        foreach (var visibilityRenderer in _visibilityRenderers)
        {
            visibilityRenderer.gameObject.SetActive(CurrentMode == Mode.All || CurrentMode == Mode.DepthOnly && visibilityRenderer.name.StartsWith("Depth"));
        }
    }

    private Renderer[] _visibilityRenderers;
    private Renderer[] _sceneRenderers;

    /// <summary>
    /// Runs as a coroutine; the work after the yield happens at the end of the first frame.
    /// </summary>
    IEnumerator Start()
    {
        if (StateManager.Exists)
        {
            StateManager.Instance.GetStateMachine("game").AddListener(this);
        }
        
        shadersWithoutLightmaps.Add(Shader.Find("Shader Graphs/Lit UV Scroll"));
        yield return new WaitForEndOfFrame();

        if (transform.childCount > splitCount + 1)
        {
            var notes = transform.GetChild(splitCount + 1);
            for (int i = 0; i < notes.childCount; i++)
            {
                notes.GetChild(i).gameObject.SetActive(true);
            }
        }        

        // Still null if RefreshMode never built the caches, for example when scene is unset or the
        // game is not playing.
        if (_visibilityRenderers != null)
        foreach (var vr in _visibilityRenderers)
        {
            // Renderers whose shader is in the exclusion list, including the UV-scroll shader
            // added above, keep their lightmap settings. The rest use lightmap 1 with identity
            // scale and offset.
            if (!shadersWithoutLightmaps.Contains(vr.sharedMaterial.shader))
            {
                vr.lightmapIndex = 1;
                vr.lightmapScaleOffset = new Vector4(1, 1, 0, 0);
            }
        }

        for (int i = 0; i < _transparentLightmapped.Count; i++)
        {
            _transparentLightmapped[i].lightmapIndex = 1;
            _transparentLightmapped[i].lightmapScaleOffset = _transparentLightmapOffset[i];
        }

        if (splitCount == 1)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (_index >= 0 && _index < _debugInfos.Count)
        {
            Gizmos.color = Color.yellow;
            var di = _debugInfos[_index];
            // Wraps negative indices; with 200 positions, i = -5 reads position 195.
            for (int i = di.startPositionIndex; i < di.endPositionIndex; i++)
            {
                Gizmos.DrawSphere(_debugPositions[(i + _debugPositions.Count) % _debugPositions.Count], 1);
            }

            Gizmos.DrawSphere(TrackInfo._aiData[di.startTrackInfoIndex].center, 1);
            Gizmos.DrawSphere(TrackInfo._aiData[di.endTrackInfoIndex].center, 1);
        }

        Gizmos.color = Color.cyan;
        if (viewPositions != null && _index >= 0 && _index < viewPositions.Count)
        {
            foreach (var v in viewPositions[_index])
            {
                Gizmos.DrawSphere(v, 1);
            }
        }
    }

    public void AddLightmappedTransparentObject(Renderer r, Vector4 offset)
    {
        _transparentLightmapped.Add(r);
        _transparentLightmapOffset.Add(offset);
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        // Unsplit tracks keep every child active, so there is no section to choose.
        if (splitCount == 1)
            return;

        if (TrackInfo == null)
            return;

        _hint = TrackInfo.NearestTrackSegment(overrideCamera != null ? overrideCamera.transform.position : Globals.Camera.transform.position, _hint);

        // Walks section boundaries in steps of count segments. For example, 100 segments with
        // splitCount 2 gives count 50: hint 30 picks section 0 and hint 60 picks section 1. Hint
        // 50 stays in section 0 because the comparison is strict.
        int count = TrackInfo._aiData.Count / splitCount;

        int newIndex = 0;
        int i = 0;

        while (i + count < _hint)
        {
            i += count;
            newIndex++;
        }
        
        // Children are toggled only when the section changes, not every frame.
        if (newIndex != _index)
        {
            _index = newIndex;

            for (int j = 0; j <= splitCount; j++)
            {
                transform.GetChild(j).gameObject.SetActive(j == _index);
            }
        }
    }

    /// <summary>
    /// Activates only the section at index and returns its root. When splitCount is 1 it activates
    /// every child and returns null instead. Outside play mode, the chosen section's direct
    /// children, each expected to carry a MeshRenderer, are reset to lightmap 0 with identity scale
    /// and offset and activated.
    /// </summary>
    public GameObject SetCurrentSection(int index)
    {
        if (splitCount == 1)
        {
            for (int j = 0; j < transform.childCount; j++)
            {
                transform.GetChild(j).gameObject.SetActive(true);
            }
            return null;
        }

        GameObject section = null;

        _index = index;
        for (int i = 0; i <= splitCount; i++)
        {
            if (i == index)
            {
                section = transform.GetChild(i).gameObject;
            }
            transform.GetChild(i).gameObject.SetActive(i == index);

            if (i == index && !Application.isPlaying)
            {
                Transform sectionTransform = this.transform.GetChild(i);
                for (int j = 0; j < sectionTransform.childCount; j++)
                {
                    MeshRenderer meshRenderer = sectionTransform.GetChild(j).GetComponent<MeshRenderer>();
                    meshRenderer.lightmapIndex = 0;
                    meshRenderer.lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
                    meshRenderer.gameObject.SetActive(value: true);
                }
            }
        }
        
        return section;
    }

    void LateUpdate()
    {
        // Runs in LateUpdate, so the camera position is read after all Update calls of the frame.
        if (autoUpdate)
        {
            Refresh();
        }
    }

    public void SetDebugInfo(List<Vector3> dPositions, List<DebugInfo> dInfos)
    {
        _debugPositions = dPositions;
        _debugInfos = dInfos;
    }

    public enum Mode
    {
        None,
        DepthOnly,
        All
    }

    /// <summary>
    /// Needs the listener registration made in Start. Only the startline state has an effect: it
    /// clears _index so the next Refresh reapplies section activation.
    /// </summary>
    public void OnEnterState(SingleState state)
    {
        if (state.Id == "startline")
        {
            _index = -1;
        }
    }
}
