/*
 * Builds a bike's visible model from three prefab slots, keeps its livery material clones, and
 * fades them with camera distance. Slot 1 is parented under slot 0, and slot 2 under the "Helmet"
 * transform inside slot 1. Generate waits until the "game" state machine leaves "racing", then
 * GenerateNow rebuilds the slots, ApplySkin swaps in fresh clones from BikeCustomizer, PrepareFade
 * runs and OnLiveryGenerated fires. Once the race has started, LateUpdate maps the camera's
 * horizontal distance to a 0..1 fade, and ApplyFade pushes it into every clone through the URP
 * surface settings. Neon is refreshed on the children's NeonMaterial components whenever the
 * global neon setting changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meltetor.StateMachines;
using Livery;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class BikeFade : JMonoBehaviour {

    /// <summary>
    /// Original shared materials mapped to the clones this component owns; the clones are destroyed
    /// in ApplySkin and OnDestroy.
    /// </summary>
    private Dictionary<Material, Material> _mapping = new Dictionary<Material, Material>();
    
    public bool useFade = true;
    /// <summary>
    /// Camera distance at which the fade reaches 0 (x) and 1 (y).
    /// </summary>
    public Vector2 fadeFromCameraRange = new Vector2(0.9f, 10f);
    /// <summary>
    /// Alpha written at fade 0 (x) and at fade 1 (y).
    /// </summary>
    public Vector2 fadeValues = new Vector2(0.1f, 0.4f);

    [Header("Debug")]
    [SerializeField]
    private float _currentFade = 1f;
    public bool selfGhost;
    
    private Shader _defaultShader;

    public Material depthOnly;
    private List<Renderer> _depthOnly;
    
    public enum SurfaceType
    {
        Opaque = 0,
        Transparent = 1
    };
    
    [SerializeField]
    private float d;

    [SerializeField]
    private List<Material> _materials = new List<Material>();
    
    private bool _raceStarted;
    
    private Gears _gears;

    public Vector3 offset;

    public VRacer.DataModel.BikeSkin skin;
    public string playerName;
    public bool generateOnLoad;

    public bool delayedLiveryRendering;

    public Transform model3D;

    public float CurrentFade => _currentFade;

    [SerializeField]
    private float _endOfRaceMultiplier = 1;

    private bool _endOfRaceFading;

    public int explicitNeonColorIndex = -1;

    public Vector3 Center => transform.TransformPoint(offset);
    
    public bool supportNeon = true;

    public bool IsGenerated => _modelList[0] != null;
    
    /// <summary>
    /// Model instances for slots 0, 1 and 2, chosen by the skin's selectedVariations.
    /// </summary>
    private GameObject[] _modelList = new GameObject[3];

    public bool removeDepthOnly = true;

    private static string mode = "_Mode";

    /// <summary>
    /// The parameter named transform hides the component's own transform. Slot 2 is switched on
    /// only while the copy is made, so the copy includes it, and is then put back to its earlier
    /// state.
    /// </summary>
    public GameObject InstantiateModel(Transform transform, int i = 0)
    {
        var helmetVisor = _modelList[2].activeSelf;
        _modelList[2].SetActive(true);
        
        var model = Instantiate(_modelList[i], transform);
        
        _modelList[2].SetActive(helmetVisor);

        var rrr = model.GetComponentsInChildren<Renderer>(true);
        foreach (var l in model.GetComponentsInChildren<Light>(true))
        {
            // Destroy takes effect at the end of the frame, so each light and particle object is
            // unparented first to take it out of the copy at once.
            l.transform.SetParent(null);
            Destroy(l.gameObject);
        }
        
        foreach (var p in model.GetComponentsInChildren<ParticleSystem>(true))
        {
            p.transform.SetParent(null);
            Destroy(p.gameObject);
        }
        foreach (var rr in rrr )
        {
            // Renderers take the parent's layer, or the "UI" layer when no parent is given.
            rr.gameObject.layer = transform != null ? transform.gameObject.layer : LayerMask.NameToLayer("UI");
        }

        return model;
    }

    public event Action OnLiveryGenerated;

    private void Awake()
    {
        if (supportNeon)
        {
            Globals.OnNeonChanged += RefreshNeon;
        }
    }

    private void OnEnable()
    {
        if (supportNeon)
        {
            ToggleNeon(Globals.UseNeonStyle);
        }
    }

    void Start()
    {
        _gears = GetComponent<Gears>();
        
        if (generateOnLoad)
        {
            Generate(skin);
        }
        else
        {
            PrepareFade();
        }
    }

    public void OnDestroy()
    {
        foreach (var m in _mapping.Values)
        {
            Destroy(m);
        }
        
        if (supportNeon)
        {
            Globals.OnNeonChanged -= RefreshNeon;
        }
    }

    void LateUpdate()
    {
        if (Globals.DontFadeOpponentsDuringRace)
        {
            // ApplyFade returns early when the value hasn't changed, so repeating this every frame
            // costs little.
            ApplyFade( fadeValues.y );
            return;
        }
        
        if (_raceStarted == false)
        {
            // Race start is latched the first time Gears is enabled. Until then nothing fades.
            if (_gears != null && _gears.enabled)
                _raceStarted = true;
            else
            {
                return;
            }
        }

        var fadeFromCamera = true;
        d = Dist(Globals.Camera.transform.position);
        Refresh(d, fadeFromCamera);
        
    }

    [ContextMenu("GenerateMainBike")]
    public void GenerateMainBike()
    {
        // The first step of the coroutine runs inside StartCoroutine, so outside the "racing"
        // state the new slots exist by the time slot 2 is hidden.
        Generate(JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSkin());
        _modelList[2].gameObject.SetActive(false);
    }
    
    [ContextMenu("GenerateSkin")]
    public void GenerateFromEditor()
    {
        GenerateNow(skin);
    }

    public void Generate(VRacer.DataModel.BikeSkin skin, Action playerSpecific = null)
    {
        // Stopping coroutines first means a newer request cancels any generation still waiting for
        // the race to end.
        StopAllCoroutines();
        StartCoroutine(GenerateCoroutine(skin, playerSpecific));
        
    }

    private IEnumerator GenerateCoroutine(VRacer.DataModel.BikeSkin skin, Action playerSpecific = null)
    {

        var sm = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");
        // Polls once a second, so generation starts up to a second after the state changes.
        while (sm.CurrentStateId == "racing")
        {
            yield return new WaitForSeconds(1);
        }

        GenerateNow(skin, playerSpecific);
    }
    
    private void GenerateNow(VRacer.DataModel.BikeSkin skin, Action playerSpecific = null)
    {
        
        this.skin = skin;

        // Destroyed from the last slot to the first because slot 2 sits inside slot 1 and slot 1
        // inside slot 0; each one is detached so it never takes the others with it.
        for (var i = _modelList.Length - 1; i >= 0; i--)
        {
            if (_modelList[i] != null)
            {
                _modelList[i].transform.SetParent(null);
                _modelList[i].SetActive(false);
                DestroyImmediate(_modelList[i]);
            }
        }
        
        for (var i = 0; i < _modelList.Length; i++)
        {
            var prefab = JMonoSingleton<DecalRendering>.Instance.DecalModels.GetInGameModel(i, skin.selectedVariations[i] );
            // A variation with no prefab leaves its slot null.
            if (prefab)
            {
                _modelList[i] = Instantiate(prefab, model3D);
            }
        }

        if (_modelList[2] != null)
        {
            _modelList[2].transform.SetParent(FindHelmet(_modelList[1].transform));
            _modelList[2].transform.localPosition = Vector3.zero;
            _modelList[2].transform.localRotation = Quaternion.identity;
        }
        
        // Livery clones are created only in play mode, so generating from the editor context menu
        // builds the models without a skin.
        if (Application.isPlaying)
        {
            ApplySkin(skin, playerName);
        }

        playerSpecific?.Invoke();

        if (_modelList[1] != null)
        {
            _modelList[1].transform.SetParent(_modelList[0].transform);
        }
        
        
        // Every transform under slot 0, including the reparented rider and helmet, is moved to
        // model3D's layer.
        foreach( var t in _modelList[0].GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = model3D.gameObject.layer;
        }

        PrepareFade();
        OnLiveryGenerated?.Invoke();
    }

    public void PrepareFade()
    {
        if (useFade)
        {
            BikeEngine bike = GetComponent<BikeEngine>();

            for (int i = 0; i < JMonoSingleton<OpponentManager>.Instance.ReplayOrRaceOpponents.Count; i++)
            {
                // Index 0 is skipped. A later entry that uses this bike under the local profile's
                // name gets a stronger minimum alpha of 0.3 and is faded to fadeValues.y straight
                // away.
                if (i > 0 && JMonoSingleton<OpponentManager>.Instance.ReplayOrRaceOpponents[i].bike == bike &&
                    JMonoSingleton<OpponentManager>.Instance.ReplayOrRaceOpponents[i].name ==
                    Globals.Profile.name)
                {
                    fadeValues.x = 0.3f;
                    ApplyFade( fadeValues.y );
                }
            }
        }
        else
        {
            // Disabling the component stops LateUpdate, so the materials keep whatever fade they
            // last had.
            enabled = false;
        }
    }
    
    private Transform FindHelmet(Transform t)
    {
        // Includes t itself and skips inactive children; the first transform named "Helmet" is
        // used.
        foreach (var d in t.GetComponentsInChildren<Transform>())
        {
            if (d.name == "Helmet")
            {
                return d;
            }
        }

        Debug.LogError("Helmet not found in biker hierarchy");

        return null;
    }
    
    public void EndOfRaceFade(Action callback)
    {
        if (_endOfRaceFading)
        {
            return;
        }

        _endOfRaceFading = true;

        // Tweens the distance-fade multiplier from 1 to 0 over two seconds, so every bike fades
        // out whatever its distance. A second call is ignored until ResetEndFade.
        DOTween.To(()=>_endOfRaceMultiplier, x=>_endOfRaceMultiplier=x, 0f, 2f).OnComplete(()=>{callback?.Invoke();});
    }

    public void ResetEndFade()
    {
        _endOfRaceMultiplier = 1;
        _endOfRaceFading = false;
    }
    
    public void ApplySkin(VRacer.DataModel.BikeSkin skin, string name = null)
    {
        this.skin = skin;

        // Neon is switched off while the old clones are destroyed and new ones made, then
        // RefreshNeon below sets it again from the global setting.
        if( Globals.UseNeonStyle )
        {
            ToggleNeon(false);
        }
        
        foreach (var m in _mapping.Values)
        {
            Destroy(m);
        }

        if (JMonoSingleton<BikeCustomizer>.Instance)
        {
            var username = string.IsNullOrEmpty(name) ? Globals.Profile.name : name;
            // An empty or null name falls back to the local profile's name for the livery.
            _mapping = JMonoSingleton<BikeCustomizer>.Instance.Customize(transform, skin, username, delayedLiveryRendering);
            
            _materials.Clear();
            foreach (var m in _mapping.Values)
            {
                _materials.Add(m);
            }
        }

        // apply missing fade
        _currentFade = -1f;
        // Resetting _currentFade is needed because ApplyFade only acts on a changed value; without
        // it the new clones would keep their opaque defaults.
        RefreshNeon();
    }

    [ContextMenu("TestToggleNeon")]
    private void RefreshNeon()
    {
        ToggleNeon(Globals.UseNeonStyle);
    }
    
    public void ToggleNeon(bool state)
    {
        ToggleNeon(transform, state);
    }
    
    public void ToggleNeon(Transform t, bool state)
    {
        // A non-negative explicitNeonColorIndex overrides each NeonMaterial's own index before it
        // refreshes.
        if (_mapping == null)
        {
            return;
        }
        
        var nn = t.GetComponentsInChildren<NeonMaterial>(true);
        foreach (var n in nn)
        {
            if (explicitNeonColorIndex >= 0)
            {
                n.index = explicitNeonColorIndex;
            }

            n.RefreshNeon(state);
        }
    }

    private float Dist(Vector3 position)
    {
        // Measured in the bike's local space relative to the offset point, with height dropped, so
        // the result is horizontal distance in local units.
        var p = transform.InverseTransformPoint(position)-(offset);
        p.y = 0;
        return p.magnitude;
    }
    
    private bool _hazeRemoved;
    
    private void Refresh(float d, bool fadeFromCamera)
    {
        // Particle systems under the bike are destroyed once, on the first distance refresh after
        // the race starts.
        if (_hazeRemoved == false)
        {
            var head = GetComponentsInChildren<ParticleSystem>(true);
            foreach (var h in head)
            {
                Destroy(h.gameObject);
            }

            _hazeRemoved = true;
        }

        // With the default range 0.9..10, a camera 5.45 units away gives (5.45-0.9)/9.1 = 0.5. An
        // end-of-race multiplier of 0.5 turns that into 0.25.
        var f = _endOfRaceMultiplier * Mathf.Clamp01((d - fadeFromCameraRange.x) / (fadeFromCameraRange.y - fadeFromCameraRange.x));
        ApplyFade(f);
    }

    private const string _keyWord1 = "_ALPHAPREMULTIPLY_ON";
    private const string _keyword2 = "_SURFACE_TYPE_TRANSPARENT";

    private void ApplyFade(float newFade)
    {
        if (_currentFade != newFade)
        {
            _currentFade = newFade;

            // Built on first use: renderers whose first shared material is depthOnly. They stay
            // active only while the bike is at least partly faded.
            if (_depthOnly == null)
            {
                _depthOnly = new List<Renderer>();
                foreach (var d in GetComponentsInChildren<Renderer>(true))
                {
                    if (d.sharedMaterials.Length == 0)
                    {
                        JLogError("No materials on "+d.name+"/"+name);
                    }
                    else if (d.sharedMaterials[0] == depthOnly)
                    {
                        _depthOnly.Add(d);
                    }
                }
            }

            foreach (var d in _depthOnly)
            {
                if (d != null)
                {
                    d.gameObject.SetActive(_currentFade < 1f);
                }
            }

            foreach (var m in _mapping.Values)
            {
                SetFade(m);
            }
        }

    }

    private void SetFade(Material material)
    {
        
        if (_defaultShader == null)
        {
            _defaultShader = material.shader;
        }

        // With the default fadeValues.y of 0.4 this branch is always taken. The opaque branch
        // needs both the fade and fadeValues.y to be at least 1.
        if (_currentFade < 1f || fadeValues.y < 1f)
        {
            material.SetFloat("_Surface",(float)SurfaceType.Transparent);
            material.EnableKeyword(_keyWord1);
            material.EnableKeyword(_keyword2);
            material.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Transparent;
            material.SetFloat("_AlphaFromBaseColor", 1f);
            var c = material.GetColor("_BaseColor");
            // With defaults 0.1 and 0.4 and a fade of 0.5, alpha becomes 0.25.
            c.a = Mathf.Lerp(fadeValues.x, fadeValues.y, _currentFade);
            material.SetColor("_BaseColor",c );
            material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite",(int) SurfaceType.Opaque);
            material.SetOverrideTag("RenderType", "Transparent");
            
            if (removeDepthOnly)
            {
                material.SetShaderPassEnabled("DepthOnly", false);
            }
        }
        else
        {
            material.SetFloat("_Surface",(float)SurfaceType.Opaque);
            material.DisableKeyword(_keyWord1);
            material.DisableKeyword(_keyword2);
            material.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Geometry;
            material.SetInt("_ZWrite",(int) SurfaceType.Transparent);
            material.SetFloat("_AlphaFromBaseColor", 0f);
            material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
            material.SetFloat("_DestBlend", 0f);
            material.SetOverrideTag("RenderType", "Opaque");
            material.SetShaderPassEnabled("DepthOnly", true);
        }
        
    }


}
