/*
 * Builds livery textures by drawing each model's receiver meshes with projected decal materials
 * into render textures through command buffers. A final livery is layered as base colour (cleared
 * target, base texture or palette-masked suit, paint and base layers), then regular decal layers,
 * then dilation and a detail/occlusion pass, either at once or as queued jobs handled one per
 * Update frame. Editing splits the work: layers under and above the selected layer are cached in
 * two textures and rebuilt only when the composition changes, the edited projector decal is
 * redrawn on alternate calls, and the pieces are stacked onto the model's livery texture.
 * CurrentModelRoot supplies the receivers for all drawing, so PrepareEditing or RenderLiveryNow
 * sets it before anything is recorded. A separate helper combines up to 16 layer textures into one
 * mask texture with ping-pong blits.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.Rendering;

namespace Livery
{
    public class DecalRendering : JMonoSingleton<DecalRendering>
    {
        /// <summary>
        /// Compared ordinally against RenderStep values, so each step includes the ones declared
        /// before it; Full runs everything.
        /// </summary>
        [SerializeField] private RenderStep _renderStep = RenderStep.Full;
        public RenderTextureFormat liveryFormat;
        /// <summary>
        /// Used outside the garage when LowMemory is true.
        /// </summary>
        public RenderTextureFormat lowQualityLiveryFormat = RenderTextureFormat.ARGB1555;
        public bool simulateLowMemory;

        /// <summary>
        /// True when the GPU reports under 3800 MB of graphics memory, or in the editor when
        /// simulateLowMemory is ticked.
        /// </summary>
        public bool LowMemory =>
            SystemInfo.graphicsMemorySize < 3800 || (Application.isEditor && simulateLowMemory);

        public RenderTextureFormat Format
        {
            get
            {
                // While the UI state machine's current state id contains "garage", the
                // full-quality format is used even on low-memory devices; otherwise low memory
                // falls back to the low-quality format.
                if (StateManager.Exists && StateManager.Instance.GetStateMachine("ui").CurrentStateFullId.Contains("garage")) return liveryFormat;
                
                if (LowMemory) return lowQualityLiveryFormat;

                return liveryFormat;
            }
        }

        /// <summary>
        /// Scales the detail texture's blend in BlendDetailMap; it is replaced by 0 when a model
        /// has no detail texture.
        /// </summary>
        [Range(0, 1)] public float detailIntensity = 1;

        private LiveryPalette _palette;
        private Texture2D _mask;
        private int _pickedLayerIndex;
        /// <summary>
        /// When 0 or more, RenderLiveryNow renders only the composition's non-base layer at this
        /// index and stores its image in debugDecalImage; an index past the end resets it to -1.
        /// </summary>
        public int debugDecalIndex = -1;
        public Texture debugDecalImage;

        public LiveryPalette Palette => _palette;

        /// <summary>
        /// Forwards to the singleton instance, so that instance must exist.
        /// </summary>
        public static Texture2D GenerateMask(Texture2D[] layers) =>
            JMonoSingleton<DecalRendering>.Instance._GenerateMask(layers);

        public Texture2D _GenerateMask(Texture2D[] layers)
        {
            // More than 16 layers logs an error and returns null before anything is allocated.
            if (layers.Length > 16)
            {
                Debug.LogError("BitMaskGenerator supports only up to 16 layers");
                return null;
            }

            // The first layer sets the output size, so the array must hold at least one texture
            // and every other layer is sampled at that size.
            var width = layers[0].width;
            var height = layers[0].height;
            var tmp1 = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            var tmp2 = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            tmp1.name = "Livery_Generate_tmp1";
            tmp2.name = "Livery_Generate_tmp2";
            RenderTexture rt = tmp1;
            var mat = new Material(maskGenerator);
            // Ping-pong: each pass makes rt the other texture and blits the previous result into
            // it with the layer index and overlay set. With 3 layers the passes are tmp1→tmp2,
            // tmp2→tmp1, tmp1→tmp2, leaving the result in tmp2, where rt points after the loop.
            for (var i = 0; i < layers.Length; i++)
            {
                rt = rt == tmp1 ? tmp2 : tmp1;
                mat.SetFloat("_LayerIndex", i);
                mat.SetTexture("_Overlay", layers[i]);
                Graphics.Blit(rt == tmp1 ? tmp2 : tmp1, rt, mat);
            }

            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            // Reads the last written texture back to the CPU; the active target is reset before
            // both temporaries are destroyed.
            RenderTexture.active = rt;
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            texture.name = "BitMaskGenerator";
            RenderTexture.active = null;
            Destroy(tmp1);
            Destroy(tmp2);
            return texture;
        }

        public Texture2D Mask => _mask;

        public int PickedLayerIndex => _pickedLayerIndex;

        private DecalModels _decalModels;

        public DecalModels DecalModels
        {
            get
            {
                // Clones the settings' model asset and initialises it on first access; later reads
                // reuse the same clone.
                if (_decalModels == null)
                {
                    _decalModels = Instantiate(Globals.Settings.BikeModels);
                    _decalModels.Init();
                }

                return _decalModels;
            }
        }

        public int rtCount;
        /// <summary>
        /// Counter appended to livery texture names, incremented on every hand-out, pooled or new.
        /// </summary>
        public int bigRtCount;

        public Material decalMaterialTemplate;
        public Material decalPaintMaterialTemplate;
        public Material blitMaterial;
        public Material dilateMaterial;
        public Material clearAlphaMaterial;
        public Material filteredPartMaterial;
        public float logoPixelBorder;

        public Shader replaceBitMask;
        public Shader blitAlbedoOverMask;
        public Shader maskGenerator;
        public Shader blitDetail;

        private Material _suitRenderPalette;
        private Material _suitRenderAlbedo;
        private Material _blitDetailMaterial;
        public Material SuitRenderPalette => _suitRenderPalette;

        private bool _refreshAll = true;
		
		private Transform _currentLiveryRoot;

        public Transform LiveryRoot
        {
            get
            {
                // Created on first access as a child of this object; CurrentModelRoot copies the
                // model's local transform onto it.
                if (_currentLiveryRoot == null)
                {
                    _currentLiveryRoot = new GameObject("_liveryPositioner").transform;
                    _currentLiveryRoot.SetParent(this.transform);
                }

                return _currentLiveryRoot;
            }
        }

        private Transform _helperGizmo;
        private Renderer _helperRenderer;

        public Renderer HelperRenderer
        {
            get
            {
                // Built once: a cube under an empty gizmo parent, shifted half a unit on x and y
                // so the gizmo's origin lies on the cube's upper x/y edge, with its collider
                // removed and its renderer hidden.
                if (_helperRenderer == null)
                {
                    _helperGizmo = new GameObject("_helperDecalGizmo").transform;
                    _helperRenderer = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<Renderer>();
                    _helperRenderer.transform.SetParent(_helperGizmo);
                    _helperRenderer.transform.localPosition = new Vector3(-0.5f, -0.5f, 0);
                    Destroy(_helperRenderer.gameObject.GetComponent<Collider>());
                    _helperRenderer.enabled = false;
                }

                // Re-parented under LiveryRoot on every read, so the gizmo follows the current
                // model's alignment.
                _helperGizmo.transform.SetParent(LiveryRoot);
                return _helperRenderer;
            }
        }

        [HeaderAttribute("Debug")] public int _debugCalls;
        public int _debugLayerCount;

        [SerializeField] private RenderTexture _finalCompositing;
        [SerializeField] private RenderTexture _under;
        [SerializeField] private RenderTexture _above;
        [SerializeField] private RenderTexture _edited;

        /// <summary>
        /// Searched by CreateRenderTexture for a texture of matching width; a match is removed from
        /// the list and handed out.
        /// </summary>
        public List<RenderTexture> _rtPool = new List<RenderTexture>();

        protected override void Awake()
        {
            base.Awake();
            _palette = new LiveryPalette();
            // Default palette string parsed by Deserialize below; RenderBaseColor refreshes the
            // palette from the composition before the palette is used.
            _palette.json =
                "255,0,0,255|0,255,0,255|0,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255|255,0,255,255";
            _palette.Deserialize();

            _suitRenderAlbedo = new Material(blitAlbedoOverMask);
            _suitRenderPalette = new Material(replaceBitMask);
            // The replacement shader starts with a picked layer of -2 and white as its replacement
            // colour.
            _suitRenderPalette.SetFloat("_PickedLayer", -2);
            _suitRenderPalette.SetColor("_ReplacementColor", Color.white);
            _blitDetailMaterial = new Material(blitDetail);

            // Falls back to the global camera when none was assigned; its view and projection
            // matrices are used for all decal mesh drawing.
            if (_renderView == null)
            {
                _renderView = Globals.Camera;
            }
        }

        private void Start()
        {
            // Any composition change marks the cached under/above textures stale, so the next
            // editing render rebuilds them.
            JMonoSingleton<DecalManager>.Instance.OnCompositionChanged += () => { _refreshAll = true; };
        }

        public void ReleaseRenderTexture(RenderTexture rt)
        {
            // Null is ignored without touching the counters.
            if (rt == null) return;

            _debugRtCount--;
            // Subtracts the same estimate CreateRenderTexture adds: 1.3 × width × height × 4
            // bytes, rounded, then integer-divided down to MB; a 4096 texture counts 83 MB and a
            // 2048 one 20 MB.
            _debugRtMemoryUsage -= Mathf.RoundToInt(1.3f * (rt.width * rt.height * 4)) / 1024 / 1024;
            Destroy(rt);
        }

        public RenderTexture CreateRenderTexture(int size = 4096)
        {
            var headset = JServices.Get<IVRRendering>().Headset;


            // On Quest targets whose headset is unreported, "unknown" or a Quest 2, the size drops
            // to 75% capped at 2048: 4096 becomes 2048 and 2048 becomes 1536.
            if (Globals.Settings.target.type == ServerType.Quest) 
            {
                if (string.IsNullOrEmpty(headset) || headset == "unknown" || headset.Contains("Quest_2"))
                {
                    size = Mathf.Min(Mathf.RoundToInt(size * .75f), 2048);
                }
            }
                

            // Pool lookup matches on width only, after the size reduction; a pooled texture keeps
            // the format and mip settings it was made with and leaves the debug counters
            // unchanged.
            for (int i = 0; i < _rtPool.Count; i++)
            {
                if (_rtPool[i].width == size)
                {
                    var rt = _rtPool[i];
                    rt.name = "LiveryRT_" + bigRtCount++;
                    _rtPool.RemoveAt(i);
                    return rt;
                }
            }

            // New textures take Format, which depends on the current UI state and memory, and get
            // mipmaps before Create.
            var newRt = new RenderTexture(size, size, 0, Format);
            _debugRtMemoryUsage += Mathf.RoundToInt(1.3f * (size * size * 4)) / 1024 / 1024;
            _debugRtCount++;
            newRt.useMipMap = true;
            newRt.name = "LiveryRT_" + bigRtCount++;
            newRt.Create();
            return newRt;
        }


        /// <summary>
        /// Extra dilation round trips in BlendDetailMap; 0 still leaves one dilation pass.
        /// </summary>
        [SerializeField] private int _dilateIterationCount;

        [SerializeField] private int _debugRtMemoryUsage;
        [SerializeField] private int _debugRtCount;
        /// <summary>
        /// Starts true, so the first RenderForEditing call flips it to false and takes the
        /// compositing half.
        /// </summary>
        private bool _flipFlop = true;
        [HideInInspector] public bool renderEditedLayer = true;

        private List<DecalData> _editedDecal = new List<DecalData>();

        private DecalData _paint;

        private Camera _renderView;

        private DecalData Paint
        {
            get
            {
                // Each read builds a new paint DecalData placed at this object's transform with
                // the PAINT library id, so repeated reads return different instances.
                _paint = new DecalData();
                _paint.color = Color.blue;
                _paint.SetMatrix(this.transform, this.transform);
                _paint.backface = false;
                _paint.libraryId = DecalData.PAINT;

                return _paint;
            }
        }

        public void PrepareEditing(DecalModelRoot root, DecalComposition composition)
        {
            // Forces the under/above textures to be rebuilt on the next compositing call.
            _refreshAll = true;
            CurrentModelRoot = DecalModels.GetModel(composition.type, composition.variation);
            // The model root's livery texture becomes the target that RenderEditingFinal draws
            // into, set to repeat wrap.
            _finalCompositing = root.LiveryTexture;
            _finalCompositing.wrapMode = TextureWrapMode.Repeat;
        }

        public void CleanAfterEditing()
        {
            // The three editing textures are created and destroyed together, so _under alone shows
            // whether they exist.
            if (_under != null)
            {
                Destroy(_under);
                Destroy(_above);
                Destroy(_edited);

                _under = null;
                _above = null;
                _edited = null;
            }
        }

        public void RenderForEditing(bool projectorDecalActive)
        {
            // Allocated on the first editing render after creation or after CleanAfterEditing.
            if (_under == null)
            {
                _under = CreateTmpRenderTexture("_UNDER");
                _above = CreateTmpRenderTexture("_ABOVE");
                _edited = CreateTmpRenderTexture("_EDITED");
            }

            _debugCalls = 0;
            // Alternates the work between calls: one call redraws only the edited decal, the next
            // rebuilds cached layers if stale and recomposes the final texture, so each half runs
            // on every second call.
            _flipFlop = !_flipFlop;
            _editedDecal.Clear();

            if (_flipFlop)
            {
                // With no active projector the list stays empty and RenderLayerGroup only clears
                // _edited to transparent.
                if (projectorDecalActive)
                {
                    _editedDecal.Add(JMonoSingleton<DecalManager>.Instance.projectorDecal); //projector
                }

                RenderLayerGroup(_edited, _editedDecal);
            }
            else
            {
                // A null decal selects the split around the selected layer; this step records
                // nothing unless a refresh is pending.
                RenderAllForEditing(JMonoSingleton<DecalManager>.Instance.composition, null,
                    JMonoSingleton<DecalManager>.Instance.SelectedLayer);
                RenderEditingFinal(JMonoSingleton<DecalManager>.Instance.composition, renderEditedLayer);
            }
        }

        /// <summary>
        /// Always 4096 square ARGB32, independent of Format and of the Quest size reduction.
        /// </summary>
        private RenderTexture CreateTmpRenderTexture(string name)
        {
            RenderTexture rt = new RenderTexture(4096, 4096, 0, RenderTextureFormat.ARGB32);
            rt.name = name;
            rt.Create();
            return rt;
        }

        public void RenderLivery(DecalComposition composition, RenderTexture finalTexture, bool delayed = false)
        {
            // Stamps the profile name into the composition before it is rendered or queued.
            composition.SetPlayerName(Globals.Profile.name);

            if (delayed)
            {
                _queue.Enqueue(new RenderJob(composition, finalTexture));
                // Enabling the component lets Update drain the queue one job per frame; Update
                // disables it again once the queue is empty.
                enabled = true; // start update rendering loop
            }
            else
            {
                RenderLiveryNow(composition, finalTexture);
            }
        }

        private void RenderLiveryNow(DecalComposition composition, RenderTexture finalTexture)
        {
            var model = DecalModels.GetModel(composition.type, composition.variation);

            // An unknown type/variation returns here and leaves finalTexture untouched.
            if (model == null) return;

            // Works at no less than 2048 square: a 1024 target renders at 2048 and is scaled down
            // by the final blit, while a 4096 target renders at 4096.
            int size = Mathf.Max(finalTexture.width, 2048);
            RenderTexture baseRenderTexture = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32);
            baseRenderTexture.wrapMode = TextureWrapMode.Repeat;

            // The model's receivers are swapped in while commands are recorded, and the previous
            // root is restored after execution so an editing session keeps its model.
            var oldRoot = CurrentModelRoot;
            CurrentModelRoot = model;
            finalTexture.wrapMode = TextureWrapMode.Repeat;

            CommandBuffer cmd = new CommandBuffer();
            cmd.name = "DecalsFinal";
            cmd.SetRenderTarget(baseRenderTexture);

            RenderBaseColor(cmd, composition);

            if (_renderStep >= RenderStep.Decals)
            {
                var list = composition.AllLayers(false);
                if (debugDecalIndex >= list.Count) debugDecalIndex = -1;
                if (debugDecalIndex >= 0)
                {
                    var d = list[debugDecalIndex];
                    list.Clear();
                    list.Add(d);
                    debugDecalImage = JMonoSingleton<DecalManager>.Instance.library.GetRender(d);
                }

                RenderLayers(cmd, list);
            }

            if (_renderStep >= RenderStep.Full)
                BlendDetailMap(cmd, composition, baseRenderTexture);

            // Copies the composed result into the target, resampling when the sizes differ.
            cmd.Blit(baseRenderTexture, finalTexture);

            // Runs the recorded commands; the temporary texture is released and the root restored
            // only after this.
            Graphics.ExecuteCommandBuffer(cmd);

            RenderTexture.ReleaseTemporary(baseRenderTexture);
            CurrentModelRoot = oldRoot;
        }

        private Queue<RenderJob> _queue = new Queue<RenderJob>();

        private void Update()
        {
            if (_queue.Count > 0)
            {
                var item = _queue.Dequeue();
                // A job whose target was destroyed after queueing is dropped; at most one job is
                // handled per frame.
                if (item.finalTexture != null)
                    RenderLiveryNow(item.composition, item.finalTexture);
            }
            else
            {
                // Stops Update calls until RenderLivery queues another job.
                enabled = false;
            }
        }

        /// <summary>
        /// Pairs a composition with its target for deferred rendering in Update.
        /// </summary>
        public class RenderJob
        {
            public DecalComposition composition;
            public RenderTexture finalTexture;

            public RenderJob(DecalComposition composition, RenderTexture finalTexture)
            {
                this.composition = composition;
                this.finalTexture = finalTexture;
            }
        }

        private void RenderAllForEditing(DecalComposition composition, DecalData selected,
            DecalLayer selectedLayer)
        {
            // Cached under/above textures are rebuilt only when _refreshAll was set by
            // PrepareEditing or a composition change.
            if (!_refreshAll) return;
            _refreshAll = false;

            // A selected decal splits the list around that decal; otherwise the split is around
            // the selected layer, and the drawn layer count is kept for debugging.
            if (selected != null)
            {
                RenderLayerGroup(_under, composition.LayerRenderList(selected, true));
                RenderLayerGroup(_above, composition.LayerRenderList(selected, false));
            }
            else
            {
                _debugLayerCount = RenderLayerGroup(_under, composition.LayerRenderList(selectedLayer, true));
                _debugLayerCount += RenderLayerGroup(_above, composition.LayerRenderList(selectedLayer, false));
            }
        }

        private int RenderLayerGroup(RenderTexture target, List<DecalData> list)
        {
            CommandBuffer cmd = new CommandBuffer();
            cmd.name = "RenderLayerGroup";
            cmd.SetRenderTarget(target);
            // Clears colour and depth to transparent black first, so an empty list leaves an empty
            // texture.
            cmd.ClearRenderTarget(true, true, new Color(0, 0, 0, 0));
            RenderLayers(cmd, list);
            Graphics.ExecuteCommandBuffer(cmd);
            return list.Count;
        }

        void RenderLayers(CommandBuffer cmd, List<DecalData> list)
        {
            // An empty list records nothing, not even the view/projection matrices.
            if (list.Count == 0) return;

            cmd.SetViewProjectionMatrices(_renderView.worldToCameraMatrix, _renderView.projectionMatrix);
            for (int i = 0; i < list.Count; i++)
            {
                var layer = list[i];
                // Each layer's material receives its projection matrix, tint, library image and a
                // _UseNormal flag that is 0 for backface layers and 1 otherwise.
                var shader = layer.GetMaterial(false);

                shader.SetMatrix("_Proj", layer.GetMatrix(false));
                shader.color = layer.color;


                shader.mainTexture = JMonoSingleton<DecalManager>.Instance.library.GetRender(layer);
                shader.SetFloat("_UseNormal", layer.backface ? 0 : 1);

                // Mirrored layers also configure their second material with the mirrored matrix;
                // shader then refers to it for the texture check, and it holds the same library
                // image.
                if (layer.mirror)
                {
                    shader = layer.GetMaterial(true);

                    shader.SetMatrix("_Proj", layer.GetMatrix(true));
                    shader.color = layer.color;
                    shader.mainTexture = JMonoSingleton<DecalManager>.Instance.library.GetRender(layer);
                    shader.SetFloat("_UseNormal", layer.backface ? 0 : 1);
                }

                // Layers with no image from the library are skipped entirely.
                if (shader.mainTexture == null) continue;

                // Every receiver of the current model is tested separately: RenderFilter and
                // RenderFilterMirrored choose which meshes take the normal and the mirrored
                // projection, each drawn as submesh 0 with pass 0.
                for (int index = 0; index < _receivers.DecalReceiverList.Count; index++)
                {
                    // Each distinct receiver mesh is recorded once; the list is never cleared
                    // here.
                    if (!_loadedMesh.Contains(_receivers.DecalReceiverList[index].meshFilter.sharedMesh))
                    {
                        _loadedMesh.Add(_receivers.DecalReceiverList[index].meshFilter.sharedMesh);
                    }

                    if (layer.RenderFilter(index))
                    {
                        cmd.DrawMesh(_receivers.DecalReceiverList[index].meshFilter.sharedMesh,
                            _receivers.DecalReceiverList[index].transform.localToWorldMatrix, layer.GetMaterial(false),
                            0, 0);
                        _debugCalls++;
                    }

                    if (layer.mirror && layer.RenderFilterMirrored(index))
                    {
                        cmd.DrawMesh(_receivers.DecalReceiverList[index].meshFilter.sharedMesh,
                            _receivers.DecalReceiverList[index].transform.localToWorldMatrix,
                            layer.GetMaterial(true), 0, 0);
                        _debugCalls++;
                    }
                }
            }
        }

        private List<Mesh> _loadedMesh = new List<Mesh>();


        private DecalModelRoot _receivers;

        /// <summary>
        /// Receivers used by every drawing method; a non-null root copies its local position,
        /// rotation and scale onto LiveryRoot, while null leaves LiveryRoot as it was.
        /// </summary>
        public DecalModelRoot CurrentModelRoot
        {
            get { return _receivers; }
            set
            {
                _receivers = value;
                if (_receivers != null)
                {
                    LiveryRoot.localPosition = _receivers.transform.localPosition;
                    LiveryRoot.localRotation = _receivers.transform.localRotation;
                    LiveryRoot.localScale = _receivers.transform.localScale;
                }
            }
        }

        /// <summary>
        /// Records the base of a livery into the active target: clear, base texture or palette,
        /// paint, then the composition's base layers.
        /// </summary>
        void RenderBaseColor(CommandBuffer cmd, DecalComposition cmp)
        {
            // Clears colour only, to transparent; helmets stop here, so they get no base texture,
            // paint or base layers.
            cmd.ClearRenderTarget(false, true, new Color(0, 0, 0, 0));
            if (cmp.type == DecalType.Helmet) return;

            // Selects the texture variation; the returned flag decides below whether the base
            // texture is copied plain or through clearAlphaMaterial.
            var foundVariation = _receivers.SetMainTextureVariation(cmp.tVariation);

            if (_receivers.MainTexture == null)
            {
                Debug.Log("HOUSTON WE HAVE A PROBLEM " +
                          ((MeshRenderer)_receivers.DecalReceiverList[0].meshRenderer).sharedMaterial.name);
            }

            // Botsuit1 draws every receiver with the palette-replacement material using the
            // composition's palette and the model's mask, then blits the base texture over it with
            // the albedo material; this path has no paint pass and ignores the BaseTexture step.
            if (cmp.type == DecalType.Botsuit1)
            {
                _palette.Refresh(cmp);
                _suitRenderPalette.SetTexture("_ReplacePalette", _palette.GetTexture());
                _mask = DecalModels.GetMask(cmp.type, cmp.variation);
                _suitRenderPalette.SetTexture("_Mask", _mask);

                for (int index = 0; index < _receivers.DecalReceiverList.Count; index++)
                {
                    cmd.DrawMesh(_receivers.DecalReceiverList[index].meshFilter.sharedMesh,
                        _receivers.DecalReceiverList[index].transform.localToWorldMatrix, _suitRenderPalette,
                        0, 0);
                }

                cmd.Blit(_receivers.MainTexture, BuiltinRenderTextureType.CurrentActive,
                    _suitRenderAlbedo);
            }
            else
            {
                // Other types copy the base texture directly when the variation was found,
                // otherwise through clearAlphaMaterial.
                if (!foundVariation)
                {
                    cmd.Blit(_receivers.MainTexture, BuiltinRenderTextureType.CurrentActive, clearAlphaMaterial);
                }
                else
                {
                    cmd.Blit(_receivers.MainTexture, BuiltinRenderTextureType.CurrentActive);
                }

                // The BaseTexture step stops after the plain base texture, skipping paint and base
                // layers.
                if (_renderStep == RenderStep.BaseTexture) return;

                // Paint is projected from this object's transform with the composition's main
                // colour onto every receiver, with no filter.
                var shader = Paint.GetMaterial(false);

                shader.SetMatrix("_Proj", Paint.GetMatrix(false));
                shader.color = cmp.mainColor;
                shader.mainTexture = JMonoSingleton<DecalManager>.Instance.library.GetRender(Paint);
                shader.SetFloat("_UseNormal", Paint.backface ? 0 : 1);


                for (int index = 0; index < _receivers.DecalReceiverList.Count; index++)
                {
                    cmd.DrawMesh(_receivers.DecalReceiverList[index].meshFilter.sharedMesh,
                        _receivers.DecalReceiverList[index].transform.localToWorldMatrix, shader, 0, 0);
                    _debugCalls++;
                }
            }

            // Base layers are part of the base colour, drawn before any regular decal layers.
            RenderLayers(cmd, cmp.AllLayers(true));
        }

        /// <summary>
        /// Records base colour, then the under, edited and above composites in that order, so the
        /// edited decal sits between the layers beneath and above the selection.
        /// </summary>
        void RenderEditingFinal(DecalComposition composition, bool rendererEditedLayer)
        {
            CommandBuffer cmd = new CommandBuffer();
            cmd.name = "DecalsFinal";
            cmd.SetRenderTarget(_finalCompositing);

            RenderBaseColor(cmd, composition);

            cmd.Blit(_under, BuiltinRenderTextureType.CurrentActive, blitMaterial);
            // Leaving out the edited texture hides the decal being edited while keeping the rest.
            if (rendererEditedLayer)
                cmd.Blit(_edited, BuiltinRenderTextureType.CurrentActive, blitMaterial);
            cmd.Blit(_above, BuiltinRenderTextureType.CurrentActive, blitMaterial);
            // Camera matrices are set again before the mesh draws that follow the blits.
            cmd.SetViewProjectionMatrices(_renderView.worldToCameraMatrix, _renderView.projectionMatrix);
            var root = JMonoSingleton<DecalManager>.Instance.EditedModel;
            // Receivers of the manager's edited model flagged filteredOut are overdrawn with
            // filteredPartMaterial.
            for (int index = 0; index < root.DecalReceiverList.Count; index++)
            {
                if (root.DecalReceiverList[index].filteredOut == true)
                {
                    cmd.DrawMesh(root.DecalReceiverList[index].meshFilter.sharedMesh,
                        root.DecalReceiverList[index].transform.localToWorldMatrix, filteredPartMaterial, 0, 0);
                    _debugCalls++;
                }
            }

            // Dilation and detail run on every compose here, regardless of _renderStep.
            BlendDetailMap(cmd, composition, _finalCompositing);

            Graphics.ExecuteCommandBuffer(cmd);
        }


        private void BlendDetailMap(CommandBuffer cmd, DecalComposition cmp, RenderTexture final)
        {
            // Helmets skip dilation and detail entirely.
            if (cmp.type == DecalType.Helmet) return;

            var tmp = RenderTexture.GetTemporary(final.width, final.height, 0, final.format);
            // Dilation ping-pongs between final and tmp: one pass plus two per iteration, ending
            // in tmp; with 2 iterations that is 5 passes.
            cmd.Blit(final, tmp, dilateMaterial);
            for (int i = 0; i < _dilateIterationCount; i++)
            {
                cmd.Blit(tmp, final, dilateMaterial);
                cmd.Blit(final, tmp, dilateMaterial);
            }

            var detail = DecalModels.GetDetails(cmp.type, cmp.variation);
            var occlusion = DecalModels.GetOcclusion(cmp.type, cmp.variation);
            _blitDetailMaterial.SetFloat("_DetailIntensity", detail == null ? 0 : detailIntensity);
            _blitDetailMaterial.SetTexture("_DetailTex", detail);
            _blitDetailMaterial.SetTexture("_OcclusionTex", occlusion);
            // The detail pass writes the dilated tmp back into final, blending detail and
            // occlusion for the composition's type and variation.
            cmd.Blit(tmp, final, _blitDetailMaterial);
            RenderTexture.ReleaseTemporary(tmp);
        }


        /// <summary>
        /// Order matters: RenderLiveryNow and RenderBaseColor compare with &gt;= and ==, so
        /// BaseTexture stops after the base texture, RenderBaseColor adds paint and base layers,
        /// Decals adds the regular layers and Full adds dilation and detail.
        /// </summary>
        public enum RenderStep
        {
            BaseTexture,
            RenderBaseColor,
            Decals,
            Full
        }
    }
}
