/*
 * Runs an in-game editor for one CustomTrackFormat track. It holds the current segment, furniture
 * and prop selection, and rebuilds renderers, race line data and gizmos after each edit. Editing
 * methods call RecordUndo first, which snapshots a clone of the whole track. They then change the
 * lists and refresh through UpdateTrack, ShowFurniture or ShowProps, and CreateGizmos. Undo and
 * Redo swap whole cloned tracks and rebuild the view through ProcessUndo. Each frame, Update
 * refreshes the segments, recomputes the race line and writes the highlighted track range to the
 * global shader vector _UVRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor
{
    public class SequenceEditor : JMonoSingleton<SequenceEditor>
    {
        /// <summary>
        /// Copied into RotateGizmo.globalRadius on every Update, so changing it in the inspector
        /// takes effect on the next frame.
        /// </summary>
        public float globalGizmoRadius = 25f;
        /// <summary>
        /// Used as Handle.pick3Ddistance in global modes 0 and 1; props in mode 3 use
        /// gizmoPropPickDistance instead.
        /// </summary>
        public float gizmoPickDistance = 0.03f;
        public float gizmoPropPickDistance = 0.1f;
        [SerializeField]
        private CustomTrackFormat _editedTrack;

        /// <summary>
        /// The mode is stored as a plain int; CreateGizmos also handles values 1 (pickups) and 3
        /// (props), which have no enum member.
        /// </summary>
        public enum Mode { Tracks = 0, Furniture = 2 }
        /// <summary>
        /// Selects what is being edited and drives the switches in Update, CreateGizmos,
        /// ShowFurniture, VerifyFurniture and ShowProps.
        /// </summary>
        int _globalMode = 0;
        /// <summary>
        /// Passed to each segment's CreateGizmo and kept below _modeCount by NextMode (wraps) and
        /// SetLayoutMode (clamps).
        /// </summary>
        int _layoutMode = 0;

        public Material racelineMaterial;
        private int _modeCount = 5;
        [SerializeField]
        private CustomSegmentBase _selected;
        private int _furnitureSelectionIndex = 0;

        public Action OnSelectedChanged;
        public Action OnFurnitureSelectedChanged;
        public Action<SegmentPickups> OnSelectPickup;
        public Action<int> OnSelectProp;
        /// <summary>
        /// Flips between -1 and -2 on each PrepareForTesting call, so the first test uses -2, the
        /// next -1, and so on.
        /// </summary>
        int _testTrackId = -1;


        /// <summary>
        /// Filled by UpdateTrack and handed to the race line once in Start; UpdateTrack edits this
        /// list in place and never reassigns it.
        /// </summary>
        private List<AiData> _raceLineData = new List<AiData>();
        private TrackRaceLine _raceLine;
        /// <summary>
        /// Each entry holds a full clone of the track plus the selection indices; any new
        /// RecordUndo empties redoStack.
        /// </summary>
        private Stack<UndoEntry> undoStack = new Stack<UndoEntry>();
        private Stack<UndoEntry> redoStack = new Stack<UndoEntry>();

        /// <summary>
        /// Set by RecordUndo and reset by Save and Clear.
        /// </summary>
        bool _trackModified = false;

        public int GlobalMode { get => _globalMode; }
        public TrackRaceLine RaceLine { get => _raceLine; }

        public CustomSegmentBase Selected
        {
            get
            {
                // With nothing selected, the first CustomSegmentBase child is picked lazily, so
                // reading Selected can itself fire OnSelectedChanged.
                if (_selected == null && GetComponentInChildren<CustomSegmentBase>() != null)
                    Selected = GetComponentInChildren<CustomSegmentBase>();
                return _selected;
            }
            set
            {
                if (_selected == value)
                    return;
                if (_selected != null)
                    _selected.Select(false);
                // Reset segments cannot be selected; asking for one selects the first segment
                // instead.
                if (value == null || value.Type != VRacerPickupType.Reset)
                    _selected = value;
                else _selected = _segments[0];

                if (_selected != null)
                    _selected.Select(true);
                
                // Fires only when the selection actually changed, after the new segment has been
                // marked selected.
                OnSelectedChanged?.Invoke();
            }
        }
        public bool IsPublished { get => _editedTrack != null && _editedTrack.published; }
        public int SelectionIndex
        {
            get
            {
                // Linear search by reference; -1 means the selection is not in the list.
                for(int i =0; i < _segments.Count; i++)
                {
                    if (_segments[i] == Selected)
                        return i;
                }
                return -1;
            }
            // The modulo uses Count - 1, so the last segment is never chosen here: with 5
            // segments, value 4 wraps to index 0 and value 3 selects index 3.
            set => Selected = _segments[value % (_segments.Count - 1)];
        }
        public SegmentFurniture SelectedFurniture
        {
            get
            {
                if (_furniture.Count <= 0)
                    return null;
                else return _furniture[FurnitureSelectionIndex];
            }
        }
        public int FurnitureSelectionIndex
        {
            // Clamps on read without changing the stored value: with 3 pieces and a stored 5 this
            // returns 2, and with no furniture it returns -1.
            get => Mathf.Min(_furnitureSelectionIndex, _furniture.Count - 1);
            set
            {
                _furnitureSelectionIndex = value;
                OnFurnitureSelectedChanged?.Invoke();
            }
        }

        public bool TrackModified { get => _trackModified; }

        /// <summary>
        /// Treats the last segment as the EndConnector closing the track; an empty track is never
        /// looped.
        /// </summary>
        public bool TrackLooped { get => _segments.Count > 0 && (_segments[_segments.Count - 1] as EndConnector).IsMostlyAligned; }

        public List<CustomSegmentBase> Segments { get => _segments; }
        public List<SegmentFurniture> Furniture { get => _furniture; }

        private List<CustomSegmentBase> _segments
        {
            get
            {
                // A fresh list is returned when no track is loaded, so anything added to it is
                // lost.
                if (_editedTrack == null)
                    return new List<CustomSegmentBase>();
                return _editedTrack.Segments;
            }
        }
        private List<SegmentFurniture> _furniture
        {
            get => _editedTrack == null ? new List<SegmentFurniture>() : _editedTrack.furniture;
        }
        private List<CustomTrackProp> _props
        {
            get => _editedTrack == null ? new List<CustomTrackProp>() : _editedTrack.props;
        }

        public PropertyController<bool> showRaceLine = new PropertyController<bool>(true);
        public PropertyController<bool> showReplay = new PropertyController<bool>(true);
        public PropertyController<bool> showFurniture = new PropertyController<bool>(true);
        private string path = "D:/vracer_track.json";

        /// <summary>
        /// Looked up with GetComponent on every access.
        /// </summary>
        public TrackReplayRibbon Replay { get => GetComponent<TrackReplayRibbon>(); }
        Vector3 _position;
        Quaternion _rotation;
        Vector3 _scale;
        private float _replayStartTime;
        GearSettingsData _gearSettings;

        /// <summary>
        /// Saves the editor transform and moves it to identity, but only when it is away from the
        /// origin; otherwise the previously saved values remain.
        /// </summary>
        public void ResetPivot()
        {
            if(transform.position.sqrMagnitude > Mathf.Epsilon)
            {
                _position = transform.position;
                _rotation = transform.rotation;
                _scale = transform.localScale;
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                transform.localScale = Vector3.one;
            }   
        }
        public void RestorePivot(Transform matchingTransform)
        {
            // A non-zero saved scale serves as the sign that ResetPivot stored something; the
            // saved transform is then applied to both this object and matchingTransform.
            if(_scale.sqrMagnitude > Mathf.Epsilon)
            {
                transform.position = _position;
                transform.rotation = _rotation;
                transform.localScale = _scale; 
                matchingTransform.position = _position;
                matchingTransform.rotation = _rotation;
                matchingTransform.localScale = _scale;
            }
        }
        private void OnEnable()
        {
            _replayStartTime = Time.time;

            // Instantiate gives a private copy, so evaluating rotation radius to speed does not
            // touch the shared gear settings.
            _gearSettings = Instantiate(Globals.CurrentGearSettings);
            _gearSettings.EvaluateRotationRadiusToSpeed();

            // The replay ribbon is shown only when a freshly recorded animation exists.
            if (JMonoSingleton<OpponentManager>.Instance.AnimationJustRecorded == null)
            {
                Replay.Show = false;
            }
            else
            {
                Replay.RefreshRenderer(JMonoSingleton<OpponentManager>.Instance.AnimationJustRecorded);
                Replay.Show = showRaceLine.Value;
            }
            // Paired with the removal in OnDisable, so Draw is hooked once per enable.
            JMonoSingleton<GizmoDisplay>.Instance.OnWillRender += Draw;
        }

        private void Start()
        {
            // Every gizmo release triggers a full gizmo rebuild, which also refreshes the
            // selection gizmos.
            JMonoSingleton<GizmoManager>.Instance.OnGizmoReleased += () => CreateGizmos();
            // The race line is created disabled; Update drives its computation and rendering
            // explicitly each frame.
            _raceLine = gameObject.AddComponent<TrackRaceLine>();
            _raceLine.enabled = false;
            _raceLine.upOffset = .5f;
            _raceLine.SetData(_raceLineData);
            _raceLine.material = racelineMaterial;
            _raceLine.TrackHelper.gameObject.layer = gameObject.layer;
            showRaceLine.OnValueChanged += x => RaceLine.Show = x;
            showReplay.OnValueChanged += x => Replay.Show = x;
            showFurniture.OnValueChanged += x => ShowProps();
        }

        private void Update()
        {
            RotateGizmo.globalRadius = globalGizmoRadius;
            // Reads _editedTrack without a null check, so a track must exist (from Load, Clear or
            // the serialized field) before the first Update.
            foreach (var seg in _editedTrack.Segments)
                seg.Refresh();
            _raceLine.ComputeRaceLineStep(TrackLooped);
            _raceLine.BuildSpeedFromGearSettings(_gearSettings);
            _raceLine.RefreshRenderer();
            _raceLine.TrackHelper.sharedMaterial.SetFloat("_MaxSpeed", _gearSettings.MaxPossibleSpeed);
            // Reset to -1 every frame; only a selected segment in mode 0 or selected furniture in
            // mode 2 replaces it with a start and end length along the track.
            Shader.SetGlobalVector("_UVRange", new Vector4(-1, -1, -1, -1));
            switch (_globalMode)
            {
                case 0:
                    if (Selected != null)
                        Shader.SetGlobalVector("_UVRange", new Vector4(JMonoSingleton<CustomTrackManager>.Instance.LengthFromStart(Selected), JMonoSingleton<CustomTrackManager>.Instance.LengthFromStart(Selected, 1), 0, 0));
                    break;
                case 2:
                    if (SelectedFurniture != null)
                        Shader.SetGlobalVector("_UVRange", new Vector4(SelectedFurniture.StartLengthOnTrack(), SelectedFurniture.EndLengthOnTrack(), 0, 0));
                    break;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            JMonoSingleton<GizmoDisplay>.Instance.OnWillRender -= Draw;
        }
        private void OnDestroy()
        {
            // Releases the furniture generated for the edited track.
            _editedTrack.ClearFurniture();
        }

        [ContextMenu("NextMode")]
        public void NextMode()
        {
            _layoutMode = (_layoutMode + 1) % _modeCount;
            CreateGizmos();
        }
        public void SetLayoutMode(int m)
        {
            _layoutMode = Mathf.Min(m, _modeCount - 1);
            CreateGizmos();
        }
        public void SetGlobalMode(int m)
        {
            _globalMode = m;
        }

        public string PrepareForTesting()
        {
            // Works on a clone so the test run cannot alter the edited track.
            var track = _editedTrack.Clone();
            _testTrackId = _testTrackId == -1 ? -2 : -1;
            track.id = _testTrackId.ToString();
            JMonoSingleton<CustomTrackManager>.Instance.TestTrack(track);
            return _testTrackId.ToString();
        }
        public void SelectNext()
        {
            // Stops before the last segment, so the closing segment is skipped: with 5 segments,
            // selection 3 wraps to 0 and selection 1 moves to 2.
            for (int i = 0; i < _segments.Count - 1; ++i)
                if (_segments[i] == Selected)
                {
                    if (i == _segments.Count - 2)
                        Selected = _segments[0];
                    else Selected = _segments[(i + 1) % _segments.Count];
                    return;
                }
        }
        public void SelectPrevious() {
            // From the first segment this wraps to Count - 2, again skipping the final segment.
            for (int i = 0; i < _segments.Count; ++i)
                if (_segments[i] == Selected)
                {
                    if (i > 0)
                        Selected = _segments[i - 1];
                    else Selected = _segments[_segments.Count - 2];
                    return;
                }
        }


        public void SplitFurnitureSegment()
        {
            RecordUndo();
            // Each furniture piece covers the track from the previous piece's end (or 0 for the
            // first) to its own end length.
            float previousSegment = FurnitureSelectionIndex == 0 ? 0 : _furniture[FurnitureSelectionIndex - 1].EndLengthOnTrack();
            // For example, a previous end of 100 and a selected end of 160 give a split point of
            // 130.
            float middleBetweenSegment = (_furniture[FurnitureSelectionIndex].EndLengthOnTrack() + previousSegment) / 2;
            float _;
            // Arguments are evaluated left to right, so FindSegment fills _ with the local
            // position before it is passed to the constructor.
            var seg = new SegmentFurniture(JMonoSingleton<CustomTrackManager>.Instance.FindSegment(middleBetweenSegment, out _), _);
            for (int i = 0; i < 3; i++)
                seg.data[i] = SelectedFurniture.data[i];
            // Inserting at the selected index places the new first half before the old piece, and
            // the same index now points at the new piece.
            _furniture.Insert(FurnitureSelectionIndex, seg);
            CreateGizmos();
        }
        public void SetFurnitureEnd(SegmentFurniture s, float l)
        {
            RecordUndo();
            CustomSegmentBase _;
            float loc;
            // Here _ is an ordinary local holding the segment found at track length l.
            _ = JMonoSingleton<CustomTrackManager>.Instance.FindSegment(l, out loc);
            s.RefreshSegment(_, loc);
            // Furniture and gizmos are rebuilt at the end of the frame through DelayedRefresh, not
            // immediately.
            StartCoroutine(DelayedRefresh());
        }

        private IEnumerator DelayedRefresh()
        {
            yield return Globals.waitForEndOfFrame;
            ShowFurniture();
            CreateGizmos();
        }

        public void AddSegment(int type)
        {
            RecordUndo();
            // When nothing is selected, SelectionIndex is -1, so index 0 is passed.
            var newSegment = _editedTrack.Create(transform, type, SelectionIndex + 1);

            // The lazy Selected getter may return the new child itself, so this check avoids
            // copying a segment's data onto itself.
            if (Selected != null && Selected != newSegment)
            {
                newSegment.data.CopyFromPreviousSegment(Selected.data);
                // Keeps hierarchy order and list order the same, both directly after the
                // selection.
                newSegment.transform.SetSiblingIndex(Selected.transform.GetSiblingIndex() + 1);
                for (int i = 0; i < _segments.Count; ++i)
                    if (_segments[i] == Selected)
                    {
                        _segments.Insert(i + 1, newSegment);
                        break;
                    }
            }
            else _segments.Add(newSegment);
            Selected = newSegment;
            // Only the new segment's neighbours are re-rendered, but the race line is rebuilt from
            // this segment onward.
            UpdateTrack(Selected);
            CreateGizmos();
        }

        public void RemoveSegment()
        {
            // The first segment is never removed, and neither is the only one.
            if (_segments.Count <= 1)
                return;
            if (Selected == _segments[0])
                return;
            RecordUndo();
            int curIndex = 0;
            for (int i = 0; i < _segments.Count; ++i)
            {
                if (_segments[i] == Selected)
                {
                    curIndex = i;
                }
            }

            _segments.Remove(Selected);
            // Destroy only takes effect at the end of the frame; detaching right away keeps
            // GetComponentInChildren in the Selected getter from finding this segment.
            Selected.transform.SetParent(null);
            Destroy(Selected.gameObject);
            // After removal curIndex points at the following segment; for example, removing index
            // 3 of 6 selects the former index 4. A Reset segment there makes it step back one.
            if (_segments[curIndex].Type == VRacerPickupType.Reset)
                curIndex--;

            Selected = _segments[curIndex];
            UpdateTrack(Selected);
            CreateGizmos();
        }

        public void RemoveFurnitureSegment()
        {
            RecordUndo();
            _furniture.RemoveAt(FurnitureSelectionIndex);

            VerifyFurniture();
            // Stores the clamped index and fires OnFurnitureSelectedChanged: removing the last of
            // 3 pieces leaves index 1.
            FurnitureSelectionIndex = FurnitureSelectionIndex;
            ShowFurniture();
            CreateGizmos();
        }

        public void Clear()
        {
            JMonoSingleton<OpponentManager>.Instance.CancelRecording();
            Replay.Show = false;
            // Every gizmo drag that has no handler of its own now keeps a single active gizmo and
            // snapshots undo before the change.
            BaseGizmo.defaultOnBeginDrag = (x) =>
            {
                JMonoSingleton<GizmoManager>.Instance.ForceSingleGizmo(x);
                RecordUndo();
            };
            if (_editedTrack != null)
                _editedTrack.Dispose();
            _editedTrack = new CustomTrackFormat();
            undoStack.Clear();
            redoStack.Clear();
            _trackModified = false;
        }
        public void SetProfileIndex(int index)
        {
            if(Selected != null && Selected.ProfileIndex != index)
            {
                RecordUndo();
                Selected.ProfileIndex = index;
                // A following EndConnector gets the same profile so the closing piece matches.
                if(Selected.next != null && Selected.next as EndConnector)
                    Selected.next.ProfileIndex = index;
                UpdateTrack(Selected);
                CreateGizmos();
            }
        }
        public void SetFurnitureIndex(int side, int index)
        {
            // Undo is recorded only when the value really changes.
            if (_furniture[FurnitureSelectionIndex].data[side] != index)
            {
                RecordUndo();
                _furniture[FurnitureSelectionIndex].data[side] = index;
                ShowFurniture();
            }
        }
        public void FindNearestPickupPosition(Vector3 position, out CustomSegmentBase _nearest, out int _subSegmentIndex, out Vector3 worldPosition, out float lengthFromStart)
        {
            worldPosition = Vector3.zero;
            // Squared distance: within 0.1 units in VR and within 10 units otherwise. If no sample
            // is this close, _nearest stays null, the index -1 and worldPosition zero.
            float _minDistance = .1f * .1f;
            if (!Meltetor.VR.VRInput.isVR)
                _minDistance = 100;

            _nearest = null;
            _subSegmentIndex = -1;
            float trackLength = 0;
            foreach (var curSegment in Segments)
            {
                if (curSegment.Type == VRacerPickupType.Reset)
                    continue;
                // Samples about one point per colliderSpacing of length, at least one: a length of
                // 25 with spacing 5 gives 5 samples at 0, 0.2, 0.4, 0.6 and 0.8.
                var segMax = Mathf.Max(1, Mathf.RoundToInt(curSegment.Length / CustomTrackManager.colliderSpacing));
                for (int i = 0; i < segMax; i++)
                {
                    float dist = 1f / segMax;

                    float start = i * dist;

                    var pos = curSegment.WorldPosition(start);

                    float d2 = (position - pos).sqrMagnitude;
                    if (d2 < _minDistance)
                    {
                        worldPosition = pos;
                        _minDistance = d2;
                        _nearest = curSegment;
                        _subSegmentIndex = i;
                        // Holds the position inside the segment; it is turned into a length from
                        // the start only after the loop.
                        trackLength = start;
                    }
                }
            }
            lengthFromStart = JMonoSingleton<CustomTrackManager>.Instance.LengthFromStart(_nearest, trackLength);
        }

        /// <summary>
        /// Passed to segment gizmos as their change callback; the edited segment's own gizmos are
        /// left alone while the others follow.
        /// </summary>
        public void NotifyRefresh(CustomSegmentBase editedSegment = null)
        {
            UpdateTrack(editedSegment);
            foreach (var seg in _segments)
                if (seg != editedSegment)
                    seg.RefreshGizmos();
        }

        private void UpdateTrack(CustomSegmentBase segmentToRefresh = null)
        {
            if (_segments == null || _segments.Count == 0)
                return;

            JMonoSingleton<CustomTrackManager>.Instance.SetSegments(_segments);
            // The manager receives the segment list before the track refreshes them, and before
            // any renderer or race line work.
            _editedTrack.RefreshSegments();

            // A null segment means a full rebuild; otherwise only its neighbourhood is refreshed.
            if (segmentToRefresh == null)
            {
                // Refresh all segments
                foreach(var seg in _segments)
                    seg.RefreshRenderer();
            }
            else
            {
                // Refresh close segments
                segmentToRefresh.previous.RefreshRenderer();
                // Relies on the segment having both previous and next; the last segment is
                // re-rendered as well.
                segmentToRefresh.RefreshRenderer();
                segmentToRefresh.next.RefreshRenderer();
                _segments[_segments.Count - 1].RefreshRenderer();
            }

            // Refresh raceline
            int raceLineIndex = 0;
            if(segmentToRefresh == null)
            {
                foreach (var segment in _segments)
                {
                    raceLineIndex = segment.AddToRaceline(_raceLineData, raceLineIndex);
                }
            }
            else
            {
                bool foundSegment = false;
                foreach (var segment in _segments)
                {
                    // Stays true once the edited segment is reached, so every later segment
                    // rewrites its entries too.
                    foundSegment = foundSegment || segment == segmentToRefresh;
                    if (foundSegment)
                        raceLineIndex = segment.AddToRaceline(_raceLineData, raceLineIndex);
                    else raceLineIndex = segment.SkipForRaceline(raceLineIndex);

                }
            }
            
            
            // Drops leftover entries when the new race line is shorter than the old one.
            if (_raceLineData.Count > raceLineIndex)
                _raceLineData.RemoveRange(raceLineIndex, _raceLineData.Count - raceLineIndex);
            // Recompute up
            for (int i = 0; i < _raceLineData.Count; i++)
            {
                // Up is the cross of the direction to the next point and right; the last entry
                // wraps to entry 0, so with 4 entries entry 3 uses entry 0.
                _raceLineData[i].up = Vector3.Cross(_raceLineData[(i + 1) % _raceLineData.Count].RaceLinePosition - _raceLineData[i].RaceLinePosition, _raceLineData[i].right).normalized;
            }
        }

        List<BaseGizmo> _pickupGizmos = new List<BaseGizmo>();
        /// <summary>
        /// Must be called before a change so the snapshot holds the state to return to.
        /// </summary>
        public void RecordUndo(BaseGizmo gizmo = null)
        {
            _trackModified = true;
            undoStack.Push(new UndoEntry(SelectionIndex, FurnitureSelectionIndex, CloneForUndo()));
            redoStack.Clear();
        }


        public void Undo()
        {
            if(undoStack.Count > 0)
            {
                var entry = undoStack.Pop();
                // The current state goes onto the redo stack before the popped snapshot replaces
                // it.
                redoStack.Push(new UndoEntry(SelectionIndex, FurnitureSelectionIndex, CloneForUndo()));
                ProcessUndo(entry);
            }
        }
        public void Redo()
        {
            if (redoStack.Count > 0)
            {
                var entry = redoStack.Pop();
                // Mirrors Undo, so repeated Undo and Redo calls move states between the two
                // stacks.
                undoStack.Push(new UndoEntry(SelectionIndex, FurnitureSelectionIndex, CloneForUndo()));
                ProcessUndo(entry);
            }
        }

        private void ProcessUndo(UndoEntry entry)
        {
            if (_editedTrack != null)
                _editedTrack.Dispose();
            // The snapshot becomes the live track without another clone; it is out of both stacks
            // at this point.
            _editedTrack = entry.track;
            _editedTrack.PostLoad(transform);
            // A stored index of -1 falls back to the first segment.
            Selected = _segments[entry.selectionIndex >= 0 ? entry.selectionIndex : 0];
            UpdateTrack();

            foreach (var seg in _furniture)
                seg.PostLoad(_segments);
            VerifyFurniture();

            ShowFurniture();
            HideProps();
            ShowProps();

            CreateGizmos();
        }


        public class UndoEntry
        {
            public int selectionIndex;
            public int furnitureSelectionIndex;
            public CustomTrackFormat track;
            public UndoEntry(int s, int s2, CustomTrackFormat data)
            {
                furnitureSelectionIndex = s2;
                selectionIndex = s;
                track = data;
            }
        }

        Transform _furnitureRoot;
        public Material furnitureMaterial;
        /// <summary>
        /// Lazily created copy of furnitureMaterial, shared by all generated furniture and prop
        /// meshes.
        /// </summary>
        Material _furnitureMaterial;

        [ContextMenu("HideFurniture")]
        public void HideFurniture()
        {
            if(_furnitureRoot != null)
            {
                // Parts are cleared before the root object is destroyed.
                var currentParts = _furnitureRoot.GetComponentsInChildren<CompositePart>();
                foreach (var part in currentParts)
                    part.Clear();
                Destroy(_furnitureRoot.gameObject);
                _furnitureRoot = null;
            }
        }


        [ContextMenu("ShowFurniture")]
        public void ShowFurniture()
        {
            // Always clears, but only generates again in modes 2 and above on a looped track.
            _editedTrack.ClearFurniture();
            if (_globalMode < 2 || !TrackLooped)
                return;
            JMonoSingleton<CustomTrackManager>.Instance.SetSegments(_segments);
            if(_furnitureMaterial == null)
                _furnitureMaterial = Instantiate(furnitureMaterial);
            _furnitureRoot = _editedTrack.GenerateFurniture(transform, false, _furnitureMaterial);
        }

        public void VerifyFurniture()
        {
            // Runs only in modes 2 and 3 on a looped track.
            if (!TrackLooped || (_globalMode != 2 && _globalMode != 3))
                return;
            
            _editedTrack.VerifyFurniture();
        }

        public void ShowProps()
        {
            // Rebuilds every prop from scratch; in mode 3 props are shown even when the
            // showFurniture toggle is off.
            HideProps();
            if (_globalMode == 3 || showFurniture.Value)
            {
                for (int i = 0; i < _props.Count; i++)
                {
                    var go = _props[i].Build(transform, JMonoSingleton<CustomTrackManager>.Instance.propsLibrary);
                    var meshes = go.GetComponentsInChildren<MeshRenderer>();
                    if(_furnitureMaterial == null)
                        _furnitureMaterial = Instantiate(furnitureMaterial);
                    foreach (var i2 in meshes)
                    {
                        i2.gameObject.layer = gameObject.layer;
                        i2.sharedMaterial = _furnitureMaterial;
                    }
                }
            }
        }

        public void HideProps()
        {
            for (int i = 0; i < _props.Count; i++)
            {
                _props[i].Dispose();
            }
        }

        public int AddProp(int libId)
        {
            RecordUndo();
            _props.Add(new CustomTrackProp(libId));
            ShowProps();
            CreateGizmos();
            // Returns the new prop's index so the caller can select it.
            return _props.Count - 1;
        }
        public int RemoveProp(int indexInList)
        {
            if (indexInList < _props.Count)
            {
                RecordUndo();
                HideProps();
                _props.RemoveAt(indexInList);
                ShowProps();
                CreateGizmos();
            }
            // Returns the index to select next: removing index 2 of 3 gives 1, and an empty list
            // gives -1. An out-of-range index changes nothing.
            return Mathf.Min(indexInList, _props.Count - 1);
        }

        
        public void Save()
        {
            _trackModified = false;
            // Clears the modified flag before the track is written to disk.
            JMonoSingleton<CustomTrackManager>.Instance.SaveUserTrackToDisk(_editedTrack);
        }

        private CustomTrackFormat CloneForUndo()
        {
            return _editedTrack.Clone();
        }

        public void Publish(Action callback)
        {
            // The track is always saved locally first; callback runs only after a successful
            // publish over a connected server.
            Save();
            if (JServices.Exists<Server.INodeServer>() && JServices.Get<Server.INodeServer>().Connected)
            {
                JServices.Get<Server.INodeServer>().Publish(_editedTrack, (trackId)=>
                {
                    _editedTrack.published = true;
                    // Marks the track published and stores the id the server returned.
                    JMonoSingleton<CustomTrackManager>.Instance.UpdateUserTrackIdToDisk(_editedTrack, trackId);
                    callback.Invoke();
                });
            }
        }

        public void Load(CustomTrackFormat track)
        {
            Clear();
            // Edits work on a clone, so the track passed in is left unchanged.
            _editedTrack = track.Clone();
            _editedTrack.PostLoad(transform);
            // Selects the second-to-last segment, the one just before the closing segment.
            Selected = _segments[_segments.Count - 2];
            UpdateTrack();

            CreateGizmos();
        }

        private void Draw()
        {
            for (int i = 0; i < _segments.Count; ++i)
            {
                // Each segment draws with its own list index.
                _segments[i].Draw(i);
            }
        }


        public void CreateGizmos()
        {
            ClearAllGizmos();

            // Mode 0 returns early after adding selection gizmos; the other modes build only their
            // own gizmo set.
            switch (_globalMode)
            {
                case 0:
                    Handle.pick3Ddistance = gizmoPickDistance;
                    foreach(var segment in _segments)
                        segment.CreateGizmo(_layoutMode, NotifyRefresh);
                    CreateSelectionGizmos();
                    return;
                case 1:
                    Handle.pick3Ddistance = gizmoPickDistance;
                    CreatePickupGizmos();
                    break;
                case 2:
                    CreateFurnitureSelectionGizmos();
                    break;
                case 3:
                    int id = 0;
                    Handle.pick3Ddistance = gizmoPropPickDistance;
                    foreach (var segment in _props)
                        segment.CreateGizmo(id++, OnSelectProp);
                    break;

            }

            
        }

        public void ClearAllGizmos()
        {
            foreach (var segment in _segments)
                segment.CreateGizmo(-1, NotifyRefresh);
            foreach (var segment in _props)
                segment.RemoveGizmo();
            JMonoSingleton<GizmoManager>.Instance.RemoveAll();
        }
        private void CreateSelectionGizmos()
        {
            for (int i = 0; i < _segments.Count - 1; ++i)
            {
                // One selection gizmo for every segment except the selected one and the last; each
                // is placed at 0.6 along and 0.5 across, in local space.
                if(i != SelectionIndex)
                {
                    var gizmo = new SelectionGizmo(i, transform.InverseTransformPoint(_segments[i].WorldPosition(0.6f, 0.5f)), transform);
                    JMonoSingleton<GizmoManager>.Instance.AddGizmo(gizmo, false);
                }
            }
        }
        private void CreateFurnitureSelectionGizmos()
        {
            float previousSegment = 0;
            for (int i = 0; i < _furniture.Count; i++)
            {
                var endLength = _furniture[i].EndLengthOnTrack();
                // Each piece gets a selection gizmo halfway through its range and an end gizmo;
                // the last piece's end gizmo is flagged.
                var gizmo = new SelectionGizmo(i, transform.InverseTransformPoint(JMonoSingleton<CustomTrackManager>.Instance.WorldPosition((endLength + previousSegment) / 2, Vector3.zero, 0.5f)), transform);
                previousSegment = endLength;
                JMonoSingleton<GizmoManager>.Instance.AddGizmo(gizmo, false);
                var endGizmo = new FurnitureEndGizmo(_furniture[i], i, i == _furniture.Count - 1, transform);
                JMonoSingleton<GizmoManager>.Instance.AddGizmo(endGizmo, false);
            }
        }
        private void CreatePickupGizmos()
        {
            foreach (var segment in _segments)
            {
                // Segments without pickup data get no pickup gizmos.
                if (segment.data.pickups != null)
                    foreach (var pickupSegment in segment.data.pickups)
                    {
                        var pickupGizmo = new PickupGizmo(segment, pickupSegment, OnSelectPickup);
                        JMonoSingleton<GizmoManager>.Instance.AddGizmo(pickupGizmo, false);
                    }
            }
        }
    }
}
