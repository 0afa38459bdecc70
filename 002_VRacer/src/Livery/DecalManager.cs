/*
 * Keeps the livery being edited as a working copy of a DecalComposition. Each layer and decal edit
 * goes through methods that first snapshot that copy for undo, then raise the events that UI and
 * rendering listen to. EditComposition starts a session: it binds a DecalModelRoot, clones the
 * composition, clears history and selects the top layer. StopEditing copies the clone back into
 * the original only when shouldSave is set. While editing, Update samples the suit color mask
 * under the projector hit each frame and drives DecalRendering. DecalModelRoot gathers a model's
 * DecalReceiver meshes, numbers them as bits for mesh filters and shows the rendered livery
 * texture on a copied material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Livery
{
    /// <summary>
    /// We can have multiple models
    /// multiple models have multiple decal receivers
    /// </summary>
    public class DecalManager : JMonoSingleton<DecalManager>
    {
        /// <summary>
        /// Raised only when the assigned tool differs from the current one, and it carries the new
        /// tool.
        /// </summary>
        public event System.Action<Tool> OnToolChanged;
        private Tool _currentTool;
        public Tool CurrentTool
        {
            get => _currentTool;
            set
            {
                if (_currentTool != value)
                {
                    _currentTool = value;
                    if (OnToolChanged != null)
                        OnToolChanged((Tool)_currentTool);
                }
            }
        }

        [Header("For editing purposes")]
        public IRenderDecalItem decalTemplate;
        [HideInInspector] public Color decalColor;

        private RenderTexture _renderMaskPixel;
        private Texture2D _blitBackMaskPixel;
        /// <summary>
        /// Palette slot under the projector, sampled in Update. It is -2 when nothing is sampled
        /// this frame and -1 when the mask texel has zero green; otherwise it is the red channel
        /// scaled by 15 and truncated. AddDecal writes the paint color into this slot.
        /// </summary>
        int _pickedLayerIndex = -2;
        /// <summary>
        /// Material that Update uses to copy one mask texel at the hit UV, passed as _UV, into a
        /// 1x1 render texture.
        /// </summary>
        public Material readMask;

        /// <summary>
        /// Decal that follows the pointer. DecalProjector rewrites its template, color, matrix and
        /// filters every LateUpdate, and AddDecal stores a clone of it.
        /// </summary>
        public DecalData projectorDecal;
        /// <summary>
        /// Last raycast result from DecalProjector, written even on a miss, when it is the default
        /// value with a zero point; Update's sqrMagnitude test relies on that zero.
        /// </summary>
        public RaycastHit projectorHitPoint;
        private DecalModelRoot _receivers;
        public bool projectorDecalActive = true;
        DecalLayer _selectedLayer;
        /// <summary>
        /// Readable label of the selected layer for the inspector, either "Layer i" or "none".
        /// </summary>
        public string selectedLayerDebug;
        
        public DecalModelRoot EditedModel => _receivers;
        public DecalLayer SelectedLayer
        {
            get
            {
                return _selectedLayer;
            }
            set
            {
                // Assigning null always passes this test, so null works as a request to reselect.
                if (_selectedLayer != value || value == null)
                {
                    selectedLayerDebug = "none";
                    _selectedLayer = value;
                    // Falls back to the top (last) layer when the value is null or not in the
                    // current composition, as after Undo or DeleteLayer. The composition must hold
                    // at least one layer here.
                    if (_selectedLayer == null || !composition.layers.Contains(_selectedLayer))
                    {
                        _selectedLayer = composition.layers[composition.layers.Count - 1];
                    }
                    // Just debug
                    for (int i = 0; i < composition.layers.Count; i++)
                    {
                        if (_selectedLayer == composition.layers[i])
                        {
                            selectedLayerDebug = "Layer " + i;
                        }
                    }
                    // Both events fire even when the fallback lands on the layer that was already
                    // selected.
                    OnSelectedLayerChanged?.Invoke();
                    OnCompositionChanged?.Invoke();
                }
            }
        }

        public event System.Action OnStartEditing;
        public event System.Action OnStopEditing;

        /// <summary>
        /// Working copy being edited. Undo and Redo replace this reference with snapshots, so
        /// listeners read it again after OnCompositionChanged rather than holding an old reference.
        /// </summary>
        public DecalComposition composition;
        /// <summary>
        /// Composition passed to EditComposition; it only receives the edits in StopEditing,
        /// through CopyTo.
        /// </summary>
        DecalComposition _editedComposition;
        public bool shouldSave;

        /// <summary>
        /// Treats layer 0 as the paint layer.
        /// </summary>
        public DecalLayer PaintLayer => composition.layers[0];

        /// <summary>
        /// Bit mask of mesh indices chosen for the custom filter mode, where bit i stands for
        /// DecalReceiver.meshIndex i.
        /// </summary>
        public uint currentCustomFilter;
        public uint currentCustomFilterMirrored;

        /// <summary>
        /// Clones taken before each edit, newest last. RecordUndo caps the list at 20 entries.
        /// </summary>
        private List<DecalComposition> _undoStack = new List<DecalComposition>();
        private List<DecalComposition> _redoStack = new List<DecalComposition>();

        /// <summary>
        /// Flips bit meshIndex of filter by subtracting it when set and adding it when clear. For
        /// meshIndex 2, filter 5 (101) gives 1, and filter 1 gives 5.
        /// </summary>
        public uint ToggleFilter(int meshIndex, uint filter)
        {
            if ((filter & (1 << meshIndex)) != 0)
            {
                return filter - (uint)(1 << meshIndex);
            }
            else
            {
                return filter + (uint)(1 << meshIndex);
            }
        }

        /// <summary>
        /// Position of decalTemplate in the library list, compared by reference, or -1 when it is
        /// absent.
        /// </summary>
        int DecalTemplateIndexInLibrary
        {
            get
            {
                for (int i = 0; i < library.list.Count; i++)
                {
                    if (library.list[i] == decalTemplate)
                        return i;
                }
                return -1;
            }
        }

        public event System.Action OnLayerListChanged;
        public event System.Action OnSelectedLayerChanged;
        public event System.Action OnLibraryItemChanged;
        public event System.Action OnCompositionChanged;


        [Header("Other")]
        public DecalLibraryList library;

        public void RefreshLayerList()
        {
            OnLayerListChanged?.Invoke();

        }
        public void RefreshDecalList()
        {
            OnSelectedLayerChanged?.Invoke();
        }

        /// <summary>
        /// Each child is detached before Destroy because Destroy only takes effect later in the
        /// frame. Detaching lowers childCount at once, so the loop ends.
        /// </summary>
        void ClearHierarchy(Transform root)
        {

            while (root.childCount > 0)
            {
                var child = root.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Snapshots, then appends an empty layer on top whose id is unique among the current
        /// layers, and selects it.
        /// </summary>
        public void CreateLayer()
        {
            RecordUndo();
            var newLayer = new DecalLayer();

            newLayer.SetUniqueId(composition.layers);

            composition.layers.Add(newLayer);
            SelectedLayer = newLayer;
            RefreshLayerList();
        }

        public void DeleteLayer(DecalLayer layer)
        {
            // The last remaining layer is never deleted, which keeps the SelectedLayer fallback
            // and PaintLayer pointing at an existing layer.
            if (composition.layers.Count > 1)
            {
                RecordUndo();
                composition.layers.Remove(layer);
                // Selecting null makes the setter pick the new top layer.
                if (SelectedLayer == layer)
                    SelectedLayer = null;

                // Decals of the removed layer are disposed once it is out of the composition.
                foreach (var decal in layer.decals)
                    decal.Dispose();

                RefreshLayerList();
                TriggerCompositionChanged();
            }
        }

        public void TriggerCompositionChanged()
        {
            OnCompositionChanged?.Invoke();
        }

        public void MoveLayerUp(DecalLayer layer)
        {
            RecordUndo();
            composition.MoveLayerUp(layer);

            RefreshLayerList();
            TriggerCompositionChanged();
        }
        public void MoveLayerDown(DecalLayer layer)
        {
            RecordUndo();
            composition.MoveLayerDown(layer);

            RefreshLayerList();
            TriggerCompositionChanged();
        }
        public void MoveLayer(DecalLayer layer, int count)
        {
            RecordUndo();
            composition.MoveLayer(layer, count);
            RefreshLayerList();
            TriggerCompositionChanged();
        }

        /// <summary>
        /// Keeps layers named "Paint" or "Decals" but empties their decal lists, and removes every
        /// other layer.
        /// </summary>
        [ContextMenu("ClearDecals")]
        public void ClearDecals()
        {
            RecordUndo();
            for (int i = 0; i < composition.layers.Count; i++)
            {
                var layer = composition.layers[i];
                if (layer.name == "Paint" || layer.name == "Decals")
                {
                    layer.decals.Clear();
                }
                else
                {
                    composition.layers.RemoveAt(i);
                    // Steps back so the element that RemoveAt shifted into slot i is still
                    // checked.
                    i--;
                }
            }
            // If the selected layer was removed, the setter reselects the top layer; this needs at
            // least one Paint or Decals layer to survive.
            if (!composition.layers.Contains(_selectedLayer))
                SelectedLayer = null;
            RefreshDecalList();
            TriggerCompositionChanged();
        }

        /// <summary>
        /// When the selected layer already holds this many decals, AddDecal opens a new layer for
        /// the next one.
        /// </summary>
        public int maxDecalCountPerLayer = 40;
        public void AddDecal()
        {
            // Special case for suits, if we're picking a color from the masks
            if (composition.type == 1 && CurrentTool == Tool.Paint && JMonoSingleton<DecalEditorController>.Instance.hitReceiver.useColorMask)
            {
                // Suit paint over a color-mask mesh: instead of adding a decal, this writes the
                // projector color into palette slot _pickedLayerIndex. The palette's serialized
                // json is then stored in the composition, so the recolor is undoable too.
                RecordUndo();
                JMonoSingleton<DecalRendering>.Instance.Palette.SetValue(_pickedLayerIndex, projectorDecal.color);
                JMonoSingleton<DecalRendering>.Instance.Palette.PrepareSerialize();
                composition.palette = JMonoSingleton<DecalRendering>.Instance.Palette.json;
            }
            else
            {
                // Every other case stores the projector decal on the selected layer.
                AddDecal(projectorDecal);
            }
        }
        public void AddDecal(DecalData decal)
        {
            RecordUndo();
            // A full layer spills into a new "Decals" layer placed right above it. With 3 layers
            // and index 2 selected, Count 3 equals 2+1, so the new layer is appended; with index 0
            // selected, it is inserted at 1.
            if (_selectedLayer.decals.Count >= maxDecalCountPerLayer)
            {
                var newLayer = new DecalLayer();
                newLayer.SetUniqueId(composition.layers);
                newLayer.name = "Decals";
                var layerIndex = composition.GetLayerIndex(_selectedLayer);
                if (composition.layers.Count == layerIndex + 1)
                {
                    composition.layers.Add(newLayer);
                }
                else
                {
                    composition.layers.Insert(layerIndex + 1, newLayer);
                }
                SelectedLayer = newLayer;
                RefreshLayerList();
            }

            // A clone is stored because projectorDecal keeps changing every frame.
            _selectedLayer.decals.Add(decal.Clone());
            RefreshDecalList();

            TriggerCompositionChanged();
        }

        /// <summary>
        /// Changes the main color without taking an undo snapshot.
        /// </summary>
        public void SetMainColor(Color c)
        {
            composition.mainColor = c;

            TriggerCompositionChanged();
        }

        public void DeleteDecal(DecalData decal)
        {
            RecordUndo();
            // The decal is disposed first; Remove only takes it out if it belongs to the selected
            // layer.
            decal.Dispose();
            _selectedLayer.decals.Remove(decal);
            RefreshDecalList();

            TriggerCompositionChanged();
        }
        public void MoveDecal(DecalData decal, int count)
        {
            RecordUndo();
            _selectedLayer.MoveDecal(decal, count);

            RefreshDecalList();
            TriggerCompositionChanged();
        }

        public void MoveDecalUp(DecalData decal)
        {
            // Takes a snapshot first. If the layer reports it cannot move the decal, Undo pops
            // that snapshot back; this swaps composition for the clone and leaves a copy on the
            // redo stack.
            RecordUndo();
            if (_selectedLayer.MoveDecalUp(decal))
            {
                RefreshDecalList();
                TriggerCompositionChanged();
            }
            else
            {
                Undo();
            }
        }
        public void MoveDecalDown(DecalData decal)
        {
            // Same snapshot-then-roll-back pattern as MoveDecalUp.
            RecordUndo();
            if (_selectedLayer.MoveDecalDown(decal))
            {
                RefreshDecalList();
                TriggerCompositionChanged();
            }
            else
            {
                Undo();
            }
        }

        /// <summary>
        /// Sets each receiver's filteredOut flag for the filter mode. Mode 0 shows all and 2 shows
        /// only currentCustomFilter. Mode 1 shows all in paint mode (mode 0) and otherwise only the
        /// mesh under the pointer.
        /// </summary>
        public void PrepareDecalReceivers(int mode, int filterMode, DecalReceiver hitReceiver, bool editFilter = false)
        {
            if(this._receivers != null)
            {
                switch (filterMode)
                {
                    case 0: // all
                        _receivers.Prepare(false, currentCustomFilter);
                        break;
                    case 1: // mirrored
                        if (mode == 0)
                        {
                            // Paint Mode
                            _receivers.Prepare(false, currentCustomFilter);
                        }
                        else
                        {
                            // With no hit receiver the filter stays 0, and every receiver is
                            // filtered out.
                            uint filter = 0;
                            if (hitReceiver != null)
                            {
                                filter += (uint)(1 << hitReceiver.meshIndex);
                            }
                            _receivers.Prepare(true, filter);
                        }
                        break;
                    case 2:
                        _receivers.Prepare(true, currentCustomFilter);
                        break;
                }

            }
        }

        public bool CanUndo => _undoStack.Count > 0;
        public bool CanRedo => _redoStack.Count > 0;

        /// <summary>
        /// Pushes a clone of the working composition. Redo passes false so that its own snapshot
        /// does not wipe the rest of the redo stack.
        /// </summary>
        public void RecordUndo(bool clearRedo = true)
        {
            if (clearRedo)
                _redoStack.Clear();

            _undoStack.Add(composition.Clone());
            // Drops the oldest snapshot once there are more than 20.
            if (_undoStack.Count > 20)
            {
                _undoStack.RemoveAt(0);   
            }
        }

        public void Undo()
        {
            if (_undoStack.Count > 0)
            {
                // Remembers the selected layer's id so the matching layer can be reselected in the
                // restored composition; if none matches, the setter falls back to the top layer.
                var layerId = _selectedLayer != null ? _selectedLayer.id : -1;

                // The current state goes to the redo stack before the newest snapshot replaces it.
                _redoStack.Add(composition.Clone());
                composition = _undoStack[_undoStack.Count - 1];
                _undoStack.RemoveAt(_undoStack.Count - 1);

                SelectedLayer = composition.GetLayerByIndex(layerId);
                RefreshLayerList();
                TriggerCompositionChanged();
            }
        }

        public void Redo()
        {
            if (_redoStack.Count > 0)
            {
                var layerId = _selectedLayer != null ? _selectedLayer.id : -1;

                // The current state goes back on the undo stack without clearing redo.
                RecordUndo(false);

                composition = _redoStack[_redoStack.Count - 1];
                _redoStack.RemoveAt(_redoStack.Count - 1);

                SelectedLayer = composition.GetLayerByIndex(layerId);
                RefreshLayerList();
                TriggerCompositionChanged();
            }
        }

        void ClearUndoStack()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        /// <summary>
        /// Renders the whole composition once per receiver, each into its own texture, rather than
        /// once for the model root.
        /// </summary>
        public void ApplyCompositionNotEfficient(DecalComposition cmp)
        {
            foreach (DecalReceiver receiver in _receivers.DecalReceiverList)
                receiver.ApplyCompositing(cmp);
        }

        public void EditComposition(DecalModelRoot root, DecalComposition comp, DecalComposition compWithEdits = null)
        {
            // Layers are fixed on the stored composition before it is cloned, so the working copy
            // starts from the fixed form.
            comp.FixLayers();
            // Points the scene's DecalProjector at this model; it passes that transform to
            // SetMatrix when building decal matrices.
            FindObjectOfType<DecalProjector>().target = root.transform;
            JLog("Start editing " + comp.name + " " + comp.type + " " + comp.variation + " RenderTarget=" + root.LiveryTexture);
            _receivers = root;
            
            JMonoSingleton<DecalRendering>.Instance.PrepareEditing(root, comp);
            _editing = true;
            _editedComposition = comp;
            // Edits go to a clone, or to compWithEdits when one is given; the original only
            // changes in StopEditing.
            composition = compWithEdits != null ? compWithEdits : comp.Clone();
            // History belongs to one session, so it is cleared once the working copy is set.
            ClearUndoStack();
            RefreshLayerList();
            SelectedLayer = composition.layers[composition.layers.Count - 1];
            TriggerCompositionChanged();
            OnStartEditing?.Invoke();
        }

        public void StopEditing(System.Action saveCallback)
        {
            JLog("Stop editing");
            // Edits reach the original only when shouldSave is set; otherwise the original is left
            // as it was.
            if (shouldSave)
            {
                composition.CopyTo(_editedComposition);
            }

            JMonoSingleton<DecalRendering>.Instance.CleanAfterEditing();
            // Resets the shader's picked slot to -2, the same value Update uses when nothing is
            // picked.
            JMonoSingleton<DecalRendering>.Instance.SuitRenderPalette.SetFloat("_PickedLayer", -2);
            _editing = false;
            if (shouldSave && saveCallback != null)
                saveCallback();
            
            OnStopEditing?.Invoke();
        }

        protected override void Awake()
        {
            base.Awake();
            // Works on a copy of the library object so runtime changes do not alter the one
            // assigned in the inspector.
            library = Instantiate(library);
            // Starting composition until EditComposition supplies one. The library must hold at
            // least one item for the default template.
            composition = new DecalComposition(0, 0, Color.red);
            decalTemplate = library.list[0];
            ClearUndoStack();
        }

        void Start()
        {
            // Runs after Awake has created the composition, so a top layer exists to select.
            SelectedLayer = composition.layers[composition.layers.Count - 1];
        }

        [Header("Compress Utility")]
        [SerializeField] private string _compressed;
        [SerializeField] private string _uncompressed;
        /// <summary>
        /// Set by EditComposition and cleared by StopEditing; it gates the per-frame work in
        /// Update.
        /// </summary>
        [SerializeField] private bool _editing = false;

        void Update()
        {
            if(_editing)
            {
                var hit = projectorHitPoint;
                // Reset each frame; it stays -2 unless the paint tool is over a color-mask mesh.
                _pickedLayerIndex = -2;
                if (CurrentTool == Tool.Paint)
                {
                    // A zero hit point means the last raycast missed.
                    if (hit.point.sqrMagnitude > 0 && JMonoSingleton<DecalEditorController>.Instance.hitReceiver != null && JMonoSingleton<DecalEditorController>.Instance.hitReceiver.useColorMask)
                    {
                        // Let's make one pixel for the mask, maybe better than using the cursor for this
                        if (_renderMaskPixel == null)
                        {
                            // The one-pixel targets are created once and reused every frame.
                            _renderMaskPixel = new RenderTexture(1, 1, 0);
                            _blitBackMaskPixel = new Texture2D(1, 1);
                        }
                        readMask.SetVector("_UV", new Vector4(hit.textureCoord.x, hit.textureCoord.y, 0f, 0f));
                        // The readMask shader samples the mask at _UV into the single pixel. That
                        // pixel is then read back to the CPU through the active render texture.
                        Graphics.Blit(JMonoSingleton<DecalRendering>.Instance.Mask, _renderMaskPixel, readMask);
                        RenderTexture.active = _renderMaskPixel;
                        _blitBackMaskPixel.ReadPixels(new Rect(0f, 0f, 1f, 1f), 0, 0, false);
                        _blitBackMaskPixel.Apply();
                        Color color = _blitBackMaskPixel.GetPixel(0, 0);
                        RenderTexture.active = null;

                        // Green above zero marks a masked texel, and red picks the slot; for
                        // example, r = 0.5 gives (int)7.5 = 7.
                        _pickedLayerIndex = color.g > 0 ? (int)(color.r * 15) : - 1;

                        JMonoSingleton<DecalRendering>.Instance.SuitRenderPalette.SetColor("_ReplacementColor", projectorDecal.color);
                    }
                }
                
                // The shader receives the slot every frame, including -2 when nothing is picked.
                JMonoSingleton<DecalRendering>.Instance.SuitRenderPalette.SetFloat("_PickedLayer", _pickedLayerIndex);

                // We need the decal shaders always on only when using the edit tool or when the we're in paint mode and over a non-mask material 
                JMonoSingleton<DecalRendering>.Instance.RenderForEditing(CurrentTool != Tool.Paint || (JMonoSingleton<DecalEditorController>.Instance.hitReceiver != null && !JMonoSingleton<DecalEditorController>.Instance.hitReceiver.useColorMask));
            }

            // Editor-only U and R keys for undo and redo.
            if(Application.isEditor)
            {
                if (Input.GetKeyDown(KeyCode.U))
                    Undo();
                if (Input.GetKeyDown(KeyCode.R))
                    Redo();
            }
        }

        /// <summary>
        /// The event fires only when the template actually changes.
        /// </summary>
        public void SetDecalTemplate(IRenderDecalItem item)
        {
            if (decalTemplate != item)
            {
                decalTemplate = item;
                OnLibraryItemChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Holds a form of serialized list of Receivers, so now if the model is split we only deal about the active model
    /// </summary>
    public class DecalModelRoot : JMonoBehaviour
    {
        /// <summary>
        /// Albedo and normal textures per variation, filled by InitVariations from the livery
        /// service.
        /// </summary>
        List<LiveryLibrary.TextureVariation> _textureVariations = new List<LiveryLibrary.TextureVariation>();

        [SerializeField] private List<DecalReceiver> _decalReceiverList = new List<DecalReceiver>();
        private Texture _mainTexture;


        public List<LiveryLibrary.TextureVariation> TextureVariations => _textureVariations;
        public List<DecalReceiver> DecalReceiverList => _decalReceiverList;
        /// <summary>
        /// Reads the first receiver's renderer, so the list must not be empty.
        /// </summary>
        public Matrix4x4 LocalToWorldMatrix => _decalReceiverList[0].meshRenderer.localToWorldMatrix;

        public Texture MainTexture
        {
            get
            {
                // Resolved on first read from the first receiver's shared material albedo, then
                // cached. It logs an error and returns null when no receiver, renderer or material
                // is available.
                if(_mainTexture == null)
                {
                    if (_decalReceiverList == null || _decalReceiverList.Count == 0 || _decalReceiverList[0].meshRenderer == null || _decalReceiverList[0].meshRenderer.sharedMaterial == null)
                    {
                        JLogError("Can't find main texture on " + name);
                    }
                    else
                    {
                        _mainTexture = _decalReceiverList[0].meshRenderer.sharedMaterial.GetTexture(BikeCustomizer.albedoProp);
                    }
                    
                }
                return _mainTexture;
            }
            set
            {
                _mainTexture = value;
            }
        }

        public Texture2D GetNormal(int index)
        {
            if (index >= 0 && index < _textureVariations.Count)
                return _textureVariations[index].normalMask;

            return null;
        }

        /// <summary>
        /// Clears the cached texture, then takes the variation's albedo when index is in range. On
        /// false, the next MainTexture read falls back to the material.
        /// </summary>
        public bool SetMainTextureVariation(int index)
        {
            _mainTexture = null;

            var valid = index >= 0 && index < _textureVariations.Count;
            if (valid)
            {
                
                _mainTexture = _textureVariations[index].albedo;
            }

            return valid;
        }

        /// <summary>
        /// Rebuilds the receiver list from all children, inactive ones included. Each receiver gets
        /// a MeshCollider if it lacks one, has its filter and renderer cached and is moved to the
        /// UI layer.
        /// </summary>
        [ContextMenu("Prepare")]
        public void Init()
        {
            _decalReceiverList.Clear();

            foreach (DecalReceiver receiver in this.gameObject.GetComponentsInChildren<DecalReceiver>(true))
            {
                if (receiver.GetComponent<MeshCollider>() == null)
                    receiver.gameObject.AddComponent<MeshCollider>();

                receiver.meshFilter = receiver.GetComponent<MeshFilter>();
                receiver.meshRenderer = receiver.GetComponent<MeshRenderer>();
                receiver.gameObject.layer = LayerMask.NameToLayer("UI");
                _decalReceiverList.Add(receiver);
            }

            // Indices follow child order and serve as bit positions in mesh filters, so filter bit
            // i refers to the receiver at list position i.
            for (int i = 0; i < _decalReceiverList.Count; i++)
            {
                _decalReceiverList[i].meshIndex = i;
            }
        }

        public void InitVariations(int type, int variation)
        {
            _textureVariations = JServices.Get<ILiveryService>().Library.GetTextureVariations(type, variation);
        }

        /// <summary>
        /// A receiver is hidden only when show is true and its bit is clear. Filter 5 (101) with
        /// show hides mesh 1 and keeps 0 and 2; show false hides none.
        /// </summary>
        public void Prepare(bool show, uint currentFilter)
        {
            foreach (var receiver in _decalReceiverList)
            {
                receiver.filteredOut = show && (currentFilter & (1 << receiver.meshIndex)) == 0;
            }
        }

        /// <summary>
        /// The render texture goes back to DecalRendering while it still exists and is destroyed
        /// directly otherwise; the material copy is destroyed either way.
        /// </summary>
        void OnDestroy()
        {
            if (JMonoSingleton<DecalRendering>.Exists)
            {
                JMonoSingleton<DecalRendering>.Instance.ReleaseRenderTexture(_dest);
            }
            else
            {
                Destroy(_dest);
            }
            Destroy(_matInstance);
        }

        public RenderTexture LiveryTexture => _dest;

        private Material _matInstance;
        private Texture _defaultAlbedo;
        private Texture _defaultNormal;

        RenderTexture _dest;
        /// <summary>
        /// Renders cmp into a render texture of the given size (default 4096), created on first
        /// call, and shows it on the model through one material copy.
        /// </summary>
        public void ApplyCompositing(DecalComposition cmp, int size = 4096)
        {
            if(_dest == null)
            {
                _dest = JMonoSingleton<DecalRendering>.Instance.CreateRenderTexture(size);
            }

            JMonoSingleton<DecalRendering>.Instance.RenderLivery(cmp, _dest, false);

            // On first call, copies the first receiver's shared material and puts the copy into
            // every renderer slot that used that material. The livery then appears on all parts
            // sharing it without changing the original material.
            if (_matInstance == null)
            {
                Material defaultMat = _decalReceiverList[0].meshRenderer.sharedMaterial;
                _matInstance = Instantiate(defaultMat);
                _defaultAlbedo = _matInstance.GetTexture(BikeCustomizer.albedoProp);
                _defaultNormal = _matInstance.GetTexture(BikeCustomizer.normalMaskProp);
                var rends = transform.GetComponentsInChildren<MeshRenderer>(true);
                foreach(var rend in rends)
                {
                    var mats = rend.sharedMaterials;
                    for(int i = 0; i < mats.Length; i++)
                    {
                        if (mats[i] == defaultMat)
                        {
                            mats[i] = _matInstance;
                            rend.sharedMaterials = mats;
                        }   
                    }
                }
            }

            _matInstance.SetTexture(BikeCustomizer.albedoProp, _dest);
            // The normal comes from the composition's texture variation, or from the material's
            // original normal when the index is out of range.
            var normal = GetNormal(cmp.tVariation);
            _matInstance.SetTexture(BikeCustomizer.normalMaskProp, normal != null ? normal : _defaultNormal);

        }

        void OnEnable()
        {
            // Subscribes on enable and unsubscribes on disable, so only active roots respond when
            // editing starts.
            JMonoSingleton<DecalManager>.Instance.OnStartEditing += OnStartEditing;
        }
        void OnDisable()
        {
            JMonoSingleton<DecalManager>.Instance.OnStartEditing -= OnStartEditing;
            // Colliders are switched off while disabled, so the projector's raycast cannot hit
            // this model.
            foreach (var receiver in _decalReceiverList)
                receiver.GetComponent<Collider>().enabled = false;
        }

        void OnStartEditing()
        {
            StartCoroutine(ActivateColliders());
        }

        /// <summary>
        /// Enables receiver colliders one by one, waiting 0.2 s before each.
        /// </summary>
        IEnumerator ActivateColliders()
        {
            foreach (var receiver in _decalReceiverList)
            {
                yield return new WaitForSeconds(0.2f);
                receiver.GetComponent<Collider>().enabled = true;
            }
        }

    }
}
