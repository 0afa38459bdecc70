/*
 * Toggles a track scene between its normal look and a neon look, and between forward and reverse
 * layouts. Prepare scans renderers for material slots whose material has a neon counterpart, taken
 * from the inspector pairs or else from data. Switch then flips _switched, swaps those slots, the
 * skybox, the default sky object and an optional lighting prefab, and calls SwitchGameObjects to
 * show the mode-only objects. The mapping list is rebuilt on each switch to neon and dropped on
 * each switch back, so scene changes made while in normal mode are picked up.
 */
using System.Collections.Generic;
using DG.DemiLib;
using FMODUnity;
using UnityEngine;

public class TrackMaterialSwitch : MonoBehaviour
{
    public TrackMaterialSwitchData data;
    public Meltetor.TrackReverseSwitchData         data2;
    public List<TrackMaterialSwitchData.MaterialMapping> mapping;
    /// <summary>
    /// True while the neon materials are applied.
    /// </summary>
    private bool _switched;
    private GameObject _defaultSky;
    private Material _skybox;
    private GameObject _alternateLighting;
    [Header("Normal/Neon Pairs")]
    public List<Meltetor.MaterialList.NormalNeonPair> pairs = new List<Meltetor.MaterialList.NormalNeonPair>();
    [Header("GameObjects")]
    public List<GameObject> normalTrackOnly;
    public List<GameObject> neonTrackOnly;
    [Header("Materials")]
    public List<Material> normalTrackOnlyMaterials;
    public List<Material>  neonTrackOnlyMaterials;


    /// <summary>
    /// Applies object visibility for the starting non-neon state before any switch.
    /// </summary>
    void Awake()
    {
        SwitchGameObjects();
        SwitchShadersToFasterVersion();
    }

    /// <summary>
    /// Forward/reverse is reapplied from Globals.Track.reverse on every call, even when the neon
    /// state already matches and Switch is skipped.
    /// </summary>
    public void SetNeonMode(bool state) {
        SwitchForwardReverse();
        if ( _switched != state )
        {
            Switch();
        }
    }

    [ContextMenu("Prepare")]
    void Prepare()
    {

        // Prepare leaves the state as non-neon, so the flip that follows in Switch always lands on
        // neon.
        _switched = false;
        mapping = new List<TrackMaterialSwitchData.MaterialMapping>();
        
        Dictionary<Material, Material> dict = new Dictionary<Material, Material>();
        
        // Add from Inspector
        foreach (var pair in pairs)
        {
            // If the same normal material appears in several pairs, the last pair wins.
            dict[pair.normal] = pair.neon;
        }
        
        // Old track
        if ( pairs.Count == 0 )
        {
            // Used only when no inspector pairs exist. It replaces the dictionary entirely.
            dict = data.MaterialDictionary();
        }
        
        // Add track renderers
        Renderer[] renderers = null;
        
        TrackVisibility trackVisibility = FindObjectOfType<TrackVisibility>();
        if ( trackVisibility )
        {
            // Inactive children are included so hidden track parts also get switched. Without a
            // TrackVisibility, every active renderer in the loaded scenes is scanned.
            renderers = trackVisibility.gameObject.GetComponentsInChildren<Renderer>(true);
        }
        else
        {
            renderers = FindObjectsOfType<Renderer>();
        }

        foreach (var r in renderers)
        {
            // Each slot is recorded separately, so a renderer that uses the same material in two
            // slots gets two mappings.
            for (int i = 0; i < r.sharedMaterials.Length; i++)
            {
                Material m = r.sharedMaterials[i];
                if( m == null ) {
                    Debug.Log("Null material on "+r.name+" index="+i);
                }
                else if( dict.ContainsKey(m) ) {
                    mapping.Add(new TrackMaterialSwitchData.MaterialMapping(r, i, m, dict[m]));
                }
            }
        }

        // Captured before switching, so that switching back can restore this skybox.
        _skybox = RenderSettings.skybox;

        uSkyPro usp = FindObjectOfType<uSkyPro>();
        if( usp != null ) _defaultSky = usp.gameObject;
    }

    public void Switch()
    {
        // Prepare runs only when turning neon on with no mapping. Because mapping is set to null
        // on the way back, every switch to neon scans the renderers again.
        if ( !_switched && ( mapping == null || mapping.Count == 0 ) )
        {
            Prepare();
        }
        
        _switched = !_switched;

        foreach (var mapping in mapping)
        {
            // Unity returns a copy of the sharedMaterials array, so the edited array has to be
            // assigned back for the change to show.
            Material[] materials = mapping.renderer.sharedMaterials; 
            Material dest = _switched ? mapping.dest : mapping.src;
            // A null target leaves that slot as it is.
            if( dest ) {
                materials[mapping.materialIndex] = dest;
            }
            mapping.renderer.sharedMaterials = materials;
        }

        if ( _switched == false )
        {
            mapping = null;
        }
        
        if ( _switched )
        {
            RenderSettings.skybox = data.skybox;
            
            if( _defaultSky != null ) _defaultSky.SetActive(false);

            if (data.lightingPrefab != null)
            {
                // The instance is kept so that switching back can destroy it.
                _alternateLighting = GameObject.Instantiate(data.lightingPrefab);
            }
        }
        else
        {
            RenderSettings.skybox = _skybox;
            
            if( _defaultSky != null ) _defaultSky.SetActive(true);

            if (_alternateLighting != null)
            {
                Destroy(_alternateLighting);   
            }
        }

        SwitchGameObjects();
    }

    /// <summary>
    /// Returns early when there is no TrackVisibility, which also skips the neonTrackOnly and
    /// normalTrackOnly lists. Refresh is called only on PipelineSpecific components under objects
    /// that have just been activated.
    /// </summary>
    private void SwitchGameObjects()
    {
        TrackVisibility trackVisibility = FindObjectOfType<TrackVisibility>();
        if ( trackVisibility == null ) return;

        var renderers = trackVisibility.transform.GetComponentsInChildren<Renderer>(true);


        foreach (var r in renderers)
        {
            data2.Process(r, _switched);
        }
        
        foreach (var go in neonTrackOnly)
        {
            if ( go )
            {
                go.SetActive(_switched);

                if (_switched)
                {
                    foreach (var r in go.GetComponentsInChildren<Meltetor.PipelineSpecific>())
                    {
                        r.Refresh();
                    }
                }
            }
        }
        
        foreach (var go in normalTrackOnly)
        {
            if ( go )
            {
                go.SetActive(!_switched);
                
                if (!_switched)
                {
                    foreach (var r in go.GetComponentsInChildren<Meltetor.PipelineSpecific>())
                    {
                        r.Refresh();
                    }
                }
            }
        }
    }

    public void SwitchToForward()
    {
        DoSwitchForwardReverse(false);
    }
    
    public void SwitchToReverse()
    {
        DoSwitchForwardReverse(true);
    }

    private void SwitchForwardReverse()
    {
        DoSwitchForwardReverse(Globals.Track.reverse);
    }

    private void DoSwitchForwardReverse(bool reverse)
    {
        TrackVisibility trackVisibility = FindObjectOfType<TrackVisibility>();
        if ( trackVisibility == null ) return;

        var renderers = trackVisibility.transform.GetComponentsInChildren<Renderer>(true);
        foreach (var r in renderers)
        {
            data2.ProcessReverse(r, reverse);
        }
        
        // Inactive emitters are included. The name suffix decides the direction: colliders on
        // emitters ending in _Reverse are enabled only in reverse, and those ending in _Forward
        // only going forward.
        StudioEventEmitter[] emitters = GameObject.FindObjectsOfType<StudioEventEmitter>(true);
        foreach (var e in emitters)
        {
            if (e.name.EndsWith("_Reverse"))
            {
                e.gameObject.GetComponent<Collider>().enabled = reverse;
            }

            if (e.name.EndsWith("_Forward"))
            {
                e.gameObject.GetComponent<Collider>().enabled = !reverse;
            }
        }
    }

    /// <summary>
    /// Does nothing unless a performance manager is registered and its CurrentLevel is 0 or below.
    /// In that case both materials of every inspector pair are passed to SwitchShaders.
    /// </summary>
    void SwitchShadersToFasterVersion()
    {
        var pm = JServices.Get<Meltetor.IPerformanceManager>();
        if ( pm == null || pm.CurrentLevel > 0 )
        {
            return;
        }

        foreach (var pair in pairs)
        {
            pm.SwitchShaders(pair.normal);
            pm.SwitchShaders(pair.neon);
        }
    }
}
