/*
 * Selects and additively loads track scenes. LoadTrack resolves an id from the track data, or else
 * uses a custom-track descriptor that loads the "CustomTrack" scene, then runs DoLoad as a
 * coroutine. DoLoad returns early when the chosen descriptor is already loaded. Otherwise it
 * unloads the previous scene and unused assets, clears custom track geometry and pickups, and
 * loads the new scene. It then adjusts lights and cameras and renders a few offscreen frames along
 * the track before calling onLoaded. IsTrackLoaded stays false from LoadTrack until DoLoad
 * finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRacer.DataModel;
using Cursor = UnityEngine.Cursor;

public class TrackManager : JMonoSingleton<TrackManager>
{
    public Material trackHelperMaterial;

    public float trackHelperTension = 20;

    public GameObject warmup;
    
    private TrackDesc _loadedTrack;

    private TrackDesc _selectedTrack;

    private TrackDesc _customTrack;

    public TrackDesc SelectedTrack => _selectedTrack;

    public TrackDesc GetTrackById(string id)
    {
        return Globals.TrackDescData.GetTrackById(id);
    }

    public List<string> GetCategories()
    {
        return Globals.TrackDescData.GetCategories();
    }
    public List<TrackDesc> GetTracksByCategory(string category = "all")
    {
        return Globals.TrackDescData.GetTracksPerCategory(category);
    }

    /// <summary>
    /// Assumes the track list is not empty.
    /// </summary>
    public TrackDesc FirstTrack => Globals.TrackDescData.tracks[0];

    private bool _isTrackLoaded = false;

    public bool IsTrackLoaded => _isTrackLoaded;

    /// <summary>
    /// An empty string when nothing is loaded.
    /// </summary>
    public string LoadedTrackId => (_loadedTrack == null) ? "" : _loadedTrack.id;

    [ContextMenu("MakeAllTracksAvailable")]
    public void MakeAllTracksAvailable()
    {
        foreach (var track in Globals.TrackDescData.tracks)
        {
            track.state = TrackDesc.State.Unlocked;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        
        // Other code reaches the current Track through this delegate; it returns null until a
        // track is selected, and passes the selected descriptor's reverse flag.
        Globals.TrackFind = TrackFind;
    }

    private Track TrackFind()
    {
        if (SelectedTrack == null) 
            return null;

        return Track.FindTrack(SelectedTrack.reverse);
    }

    

    /// <summary>
    /// Loads a track by its name or Id.
    /// If the track doesn't exist, it will load a custom track
    /// </summary>
    public void LoadTrack(string id, Action onLoaded)
    {
        // Cleared first, so IsTrackLoaded reads false until DoLoad finishes, even on the
        // already-loaded path.
        _isTrackLoaded = false;
        _selectedTrack = GetTrackById(id);

        if (_selectedTrack == null)
        {
            // The descriptor is reused when the id repeats, and DoLoad compares descriptors by
            // reference, so reloading the same custom id takes the early path instead of
            // rebuilding.
            if (_customTrack == null || _customTrack.id != id)
            {
                _customTrack = new TrackDesc();
                _customTrack.scene = "CustomTrack";
                _customTrack.state = TrackDesc.State.Unlocked;
                _customTrack.id = id;
                JLog("loading custom track " + id);
            }

            _selectedTrack = _customTrack;
        }
        else
        {
            // Clearing this keeps DoLoad from building custom geometry for a listed track.
            _customTrack = null;
        }

        if (_selectedTrack == null)
            _selectedTrack = Globals.TrackDescData.tracks[0];

        StartCoroutine(DoLoad(onLoaded));
    }
        
    public void Unload(Action callback = null)
    {
        if (_loadedTrack != null)
        {
            // _loadedTrack is cleared straight away, while the callback waits for both the scene
            // unload and the asset cleanup.
            JLog("unloading " + _loadedTrack.Scene);
            _isTrackLoaded = false;
            SceneManager.UnloadSceneAsync(_loadedTrack.Scene).completed += (x)=>
            {
                Resources.UnloadUnusedAssets().completed += (a) =>
                {
                    callback?.Invoke();
                };
            };
            _loadedTrack = null;
        }   
        else
        {
            callback?.Invoke();
        }
    }

    void LogLightmaps()
    {
    }

    private IEnumerator DoLoad(Action onLoaded)
    {

        // Reference comparison against the loaded descriptor; only the neon style is reapplied,
        // and one frame passes before onLoaded.
        if (_selectedTrack == _loadedTrack)
        {
            TrackMaterialSwitch sw2 = FindObjectOfType<TrackMaterialSwitch>();
            if (sw2 != null)
            {
                sw2.SetNeonMode(Globals.UseNeonStyle);
            }

            yield return Globals.waitForEndOfFrame;
            _isTrackLoaded = true;
            onLoaded();
            yield break;
        }

        if (_loadedTrack != null)
        {
            // Each step is awaited, so the old scene and its assets are gone before the new scene
            // loads.
            yield return SceneManager.UnloadSceneAsync(_loadedTrack.Scene);

            yield return Resources.UnloadUnusedAssets();
            
            LogLightmaps();
        }
        
        CustomTrackManager.Instance.Unbuild();
        PickupManager.Instance.CleanRegisteredPickups();

        DestroyImmediate(Globals.Camera.gameObject.GetComponent<usky.uSkyAtmosphericCamera>());

        if (_customTrack != null)
        {
            JLog("building custom track " + _customTrack.id);
            // Custom geometry is built before the "CustomTrack" scene loads.
            CustomTrackManager.Instance.Build(_customTrack.id);
        }

        yield return SceneManager.LoadSceneAsync(_selectedTrack.Scene, LoadSceneMode.Additive);

        _loadedTrack = _selectedTrack;
        
        LogLightmaps();

        TrackVisibility vis = FindObjectOfType<TrackVisibility>(true);
        if (vis != null) {
            vis.gameObject.SetActive(true);
        }


        TrackGameObjectsToEnable tste = FindObjectOfType<TrackGameObjectsToEnable>();

        if (tste != null)
        {
            tste.Init();
        }

        Globals.Track.Init();

        // The loaded scene becomes active, so newly created objects go into it and its lighting
        // settings apply.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(_loadedTrack.Scene));

        var x = FindObjectsOfType<Light>();
        int uiMask = 1 << LayerMask.NameToLayer("UI");
        // Lights whose mask is exactly the UI layer are left alone. Every other light outside the
        // hangar scene loses the UI, InGameUI and UI_Env layers, so it no longer lights objects on
        // them.
        int mask = (1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("InGameUI")) | (1 << LayerMask.NameToLayer("UI_Env"));
        foreach (var l in x)
        {
            if (l.gameObject.scene.name == "_xHangar")
                continue;
                
            if (l.cullingMask != uiMask)
            {
                l.cullingMask &= ~mask;
            }
        }

        var skybox = FindObjectOfType<uSkyPro>();
        if (skybox)
        {
            skybox.DisableSkyboxOcean = true;
        }

        // Turns off every camera that is neither under the main camera's parent nor under a
        // PubRenderer, including cameras that came with the track scene.
        foreach (var camera in FindObjectsOfType<Camera>())
        {
            if (camera.transform.IsChildOf(Globals.Camera.transform.parent) == false
                && camera.gameObject.GetComponentInParent<PubRenderer>() == null)
            {
                camera.gameObject.SetActive(false);
            }
        }


        yield return Globals.waitForEndOfFrame;

        // Init runs a second time, one frame after the scene setup above.
        if (tste != null)
        {
            tste.Init();
        }

        var tmpCam = new GameObject("tmpCam").AddComponent<Camera>();
        tmpCam.farClipPlane = Globals.Camera.farClipPlane;
        tmpCam.cullingMask = Globals.Camera.cullingMask;
        tmpCam.clearFlags = CameraClearFlags.Color;
        tmpCam.enabled = false;

        // A small offscreen target with a 24-bit depth buffer; it is released and the camera
        // destroyed after the loop.
        var rt = RenderTexture.GetTemporary(256, 256, 24);
        tmpCam.targetTexture = rt;

        // The loop starts at 1, so nine renders are made at 0.1 to 0.9 of the track, one per
        // frame, and particle warmup is triggered only before the first.
        int renderCount = 10;
        //render visible pixels, particles uses this
        for(int i = 1; i < renderCount; ++i)
        {
            Globals.Track.TrackInfo.Position(i * 1f/ renderCount, out var p, out var forward, 0.5f);
            tmpCam.transform.position = p;
            tmpCam.transform.LookAt(tmpCam.transform.position + forward);
            
            //signal particle warmup
            if (i == 1)
                PickupManager.Instance.FxWarmup(tmpCam.transform);
                
            tmpCam.Render();
            yield return Globals.waitForEndOfFrame;
        }
                
        RenderTexture.ReleaseTemporary(rt);
        Destroy(tmpCam.gameObject);

        TrackMaterialSwitch sw = FindObjectOfType<TrackMaterialSwitch>();
        if (sw != null)
        {
            sw.SetNeonMode(Globals.UseNeonStyle);
        }

        // Set before the final frame wait, so IsTrackLoaded turns true a frame before onLoaded
        // runs.
        _isTrackLoaded = true;

        yield return Globals.waitForEndOfFrame;

        Instantiate(warmup, Globals.Camera.transform);
        onLoaded();
    }   
}
