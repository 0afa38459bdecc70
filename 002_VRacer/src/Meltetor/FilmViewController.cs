/*
 * Drives a replay camera-film editor. It draws the film's shots and keyframes as bars across the
 * visible replay window, forwards add, remove and select actions to an IFilmController, and keeps
 * a capped undo/redo history made of whole-film clones. The replay manager is fetched in OnEnable
 * and the film controller in Start, and the view is redrawn whenever the range, the selection or
 * the film changes. Each editing action calls RecordUndo first, and that call can cancel the
 * action. The serializable film model counts keyframe frames at 90 per second, and
 * KeyFramedTransform stores a transform as seven floats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using Meltetor.UI.Interface;
using UnityEngine.UI;
using VRacer.DataModel;
using VRacer.UI.View;
using Meltetor;
using Meltetor.UI;
using Newtonsoft.Json;
using TMPro;

namespace Meltetor
{
    public class FilmViewController : JMonoBehaviour
    {
        /// <summary>
        /// Noise-profile index bound to the shake slider. Its change handler writes into the
        /// selected shot unless _sendPropEvents is false.
        /// </summary>
        PropertyController<int> _noiseProp = new PropertyController<int>(-1);
        bool _sendPropEvents = true;
        
        /// <summary>
        /// The visible window is ReplayRange scaled by Length, in the same units as shot Range. For
        /// example, a range of (0.25, 0.5) on a Length of 120 gives (30, 60).
        /// </summary>
        protected Vector2 ReplaySegment
        {
            get { return _replayManager.ReplayRange * _replayManager.Length; }
        }

        IFilmController ctrl;

        IRaceReplayManager _replayManager;

        [Header("UI")]
        [SerializeField]
        ShotViewController _shotViewController;
        [SerializeField]
        GameObject _forceHide;
        [SerializeField]
        RectTransform _shotsContainer;
        [SerializeField]
        Image _addKeyFrameButton;
        [SerializeField]
        Meltetor.UI.UIEvents _removeKeyButton, _addShotButton, _removeShotButton, _undoButton, _redoButton;
        Color _initialAddKeyFrameButtonColor;

        /// <summary>
        /// Time.time of the last replay time change, used to hold back the red add-key highlight
        /// for 0.1 s afterwards.
        /// </summary>
        float _lastMove = 0;

        BikeRigFreeCam _freeCam;

        /// <summary>
        /// Every UI object RedrawShots creates is kept here and destroyed at the start of the next
        /// redraw.
        /// </summary>
        List<GameObject> _garbage = new List<GameObject>();

        /// <summary>
        /// Undo history is reset each time the editor opens. The back button is routed through
        /// OnTryLeave so unsaved edits raise a warning.
        /// </summary>
        private void OnEnable()
        {
            _replayManager = JServices.Get<IRaceReplayManager>();
            ClearUndoStack();
            RedrawShots();
            UICoreController.Instance.backButtonCallback = OnTryLeave;
        }

        void OnDisable()
        {
            _replayManager.UnloadReplay();
            UICoreController.Instance.backButtonCallback = null;
        }

        void Start()
        {
            var count = _replayManager.ReplayOpponents.Count;

            // Index 0 is always labelled "none" in place of noiseProfiles[0]'s name. This needs at
            // least one noise profile, or the assignment throws.
            var noiseNames = new string[noiseProfiles.Length];
            noiseNames[0] = "none";
            for (int i = 1; i < noiseNames.Length; i++)
                noiseNames[i] = noiseProfiles[i].name;

            _shake.Bind(_noiseProp, new Vector2Int(0, noiseNames.Length), noiseNames);
            
            _noiseProp.OnValueChanged += x => {
                if (!_sendPropEvents)
                    return;
                ctrl.SelectedShot.noise = x;
            };

            // The slider value is divided by 100 for the free camera, which matches RedrawShots
            // multiplying the keyframe time by 100.
            _timeSlider.onValueChanged.AddListener(x => {
                if (_freeCam == null)
                    _freeCam = FindObjectOfType<BikeRigFreeCam>();
                _freeCam.SetTimeModifier(x * 0.01f);
            });

            _initialAddKeyFrameButtonColor = _addKeyFrameButton.color;

            _replayManager.OnRangeChanged += RedrawShots;

            // Any replay time change stamps _lastMove and resets the add-key highlight.
            _replayManager.OnTimeChanged += () => {
                _lastMove = Time.time;
                _addKeyFrameButton.color = _initialAddKeyFrameButtonColor;
            };

            ctrl = JServices.Get<IFilmController>();
            ctrl.OnSelectionChanged += RedrawShots;
            ctrl.OnFilmChanged += RedrawShots;
            // The button turns red only when the replay is paused, no shot modify session is open,
            // and more than 0.1 s has passed since the last time change.
            ctrl.OnSelectedKeyframeEdited += () => {
                if (Time.time - _lastMove > 0.1 && _replayManager.Speed == 0 && !_shotViewController.Modifying) {
                    _addKeyFrameButton.color = Color.red;
                }
            };

            RedrawShots();
            
        }

        [SerializeField]
        RectTransform _shotTemplate;
        [SerializeField]
        RectTransform _keyFrameTemplate;

        [Header("KeyFrameParams")]
        [SerializeField]
        Slider _timeSlider;
        public NoiseSettings[] noiseProfiles;
        [SerializeField]
        ComboSliderController _shake;

#pragma warning disable CS0414
        [Header("Shots")]
        [SerializeField]
        Color _shotColor;
        [Header("Shots")]
        [SerializeField]
        Color _selectedShotColor;
#pragma warning restore CS0414

        private void Update()
        {
            // _forceHide is switched off on every frame while this component is active.
            if (_forceHide)
                _forceHide.SetActive(false);
            RefreshUI();
        }

        void RefreshUI()
        {
            // Button states are polled every frame instead of being updated on events.
            _undoButton.SetInteractable(CanUndo);
            _redoButton.SetInteractable(CanRedo);
            _addShotButton.SetInteractable(ctrl.CanAddShot);
            _removeShotButton.SetInteractable(ctrl.CanRemoveShot);
            _removeKeyButton.SetInteractable(ctrl.CanRemoveSelectedKey);
        }

        // --- Shot editor ---

        void RedrawShots()
        {
            // Nothing is drawn without a controller and at least one shot. The call from OnEnable
            // returns here on the first enable, because ctrl is only assigned in Start.
            if (ctrl == null || ctrl.Film == null || ctrl.Film.shots.Count == 0)
                return;

            _addKeyFrameButton.color = _initialAddKeyFrameButtonColor;

            for (int i = 0; i < _garbage.Count; i++)
                Destroy(_garbage[i]);
            _garbage.Clear();

            var y = 0f;

            RectTransform lastTransform = null;

            var width = _shotsContainer.rect.width;

            foreach (var shot in ctrl.Film.shots)
            {
                // A shot is drawn if it covers the whole window, or if its start or its end falls
                // inside the window.
                if (shot.Range.x <= ReplaySegment.x && shot.Range.y >= ReplaySegment.y || 
                    (shot.Range.x >= ReplaySegment.x && shot.Range.x <= ReplaySegment.y) ||
                    (shot.Range.y >= ReplaySegment.x && shot.Range.y <= ReplaySegment.y)
                ) {
                    var rec = Instantiate<RectTransform>(_shotTemplate, _shotsContainer.transform);
                    lastTransform = rec;

                    // Positions are fractions of the window. With window (30, 60) and a shot at
                    // (20, 40), x = -1/3 and w = 2/3; clipping then gives x = 0 and w = 1/3.
                    var x = (shot.Range.x - ReplaySegment.x) / (ReplaySegment.y - ReplaySegment.x);
                    var w = (shot.Range.y - shot.Range.x) / (ReplaySegment.y - ReplaySegment.x);
                    if (x < 0)
                    {
                        w += x;
                        x = 0;
                    }
                    // Clamps the right edge so the bar never runs past the container.
                    w = Mathf.Min(w, 1 - x);
                    rec.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w * width);
                    rec.transform.localPosition = new Vector3(x * width, y);
                    rec.GetComponent<Graphic>().color = shot == ctrl.SelectedShot ? _selectedShotColor : _shotColor;

                    _garbage.Add(rec.gameObject);

                    foreach (var key in shot.keyframes)
                    {
                        if (key.Time >= ReplaySegment.x && key.Time <= ReplaySegment.y)
                        {
                            var keyRect = Instantiate<RectTransform>(_keyFrameTemplate, _shotsContainer.transform);
                            keyRect.transform.localPosition = new Vector3((key.Time - ReplaySegment.x) / (ReplaySegment.y - ReplaySegment.x) * width, y);
                            _garbage.Add(keyRect.gameObject);

                            if (key == ctrl.SelectedKeyFrame)
                                keyRect.GetComponent<Image>().color = Color.red;
                        }
                    }

                    // y toggles between 0 and the template height, so consecutive visible shots
                    // sit on alternating rows.
                    y = _shotTemplate.rect.height - y;
                }
            }

            // The last drawn bar is stretched to the container's right edge.
            if (lastTransform != null)
            {
                lastTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width - lastTransform.transform.localPosition.x);
            }

            // The noise handler is muted while the slider is synced from the shot, so showing a
            // value is not written back as an edit.
            _sendPropEvents = false;
            _noiseProp.Value = ctrl.SelectedShot.noise;
            _sendPropEvents = true;

            // The selected keyframe's value must be a ViewInfo or the cast throws. Its time is
            // shown in slider units, multiplied by 100.
            _timeSlider.value = ((ViewInfo)ctrl.SelectedKeyFrame.value).time * 100;
        }

        public void Next()
        {
            ctrl.SelectNextKey();
        }

        public void Previous()
        {
            ctrl.SelectPreviousKey();
        }

        // --- Editing ---

        public void AddKey()
        {
            if (!RecordUndo())
                return;
            
            // The new keyframe's type comes from mapping the selected shot's type through typeMap.
            var newKeyType = ctrl.typeMap[ctrl.SelectedShot.type];
            ctrl.AddKeyFrame(newKeyType);
        }

        public void AddShot()
        {
            if (!RecordUndo())
                return;
            
            var newKeyType = ctrl.typeMap[ctrl.SelectedShot.type];
            ctrl.AddShot(newKeyType);
        }

        public void RemoveShot()
        {
            if (!RecordUndo())
                return;
            
            ctrl.RemoveShot();
        }

        /// <summary>
        /// Set by each recorded edit, undo and redo. OnTryLeave reads it to decide whether to warn
        /// before leaving.
        /// </summary>
        bool _filmChanged = false;

        public void Save()
        {
             // The unsaved flag is cleared only when saving succeeds.
             _replayManager.SaveReplay(success => {
                 if (success)
                     _filmChanged = false;
                LobbyManager.Instance.DisplayPopup(new PopupContext("save",
                    success ? "edited replay saved" : "replay error", PopupContext.Mode.AutoClose));
                });
        }

        public void RemoveSelected()
        {
            if (!RecordUndo())
                return;
            
            ctrl.RemoveSelectedKey();
        }

        public bool CanUndo { get { return _undoStack.Count > 0; } }
        public bool CanRedo { get { return _redoStack.Count > 0; } }

        /// <summary>
        /// Lists of film clones used as stacks, with the top at the end.
        /// </summary>
        List<VFilm> _undoStack = new List<VFilm>(), _redoStack = new List<VFilm>();

        /// <summary>
        /// While the shot editor is mid-modify, this only closes that session and returns false, so
        /// the caller drops its edit. Otherwise it snapshots the film as it was before the change.
        /// </summary>
        public bool RecordUndo(bool clearRedo = true)
        {
            if (_shotViewController.Modifying)
            {
                _shotViewController.QuitModify(false);
                return false;
            }

            _filmChanged = true;

            // A new edit discards redo history. Redo passes false so the rest of its stack
            // survives.
            if (clearRedo)
                _redoStack.Clear();

            _undoStack.Add(ctrl.Film.Clone());

            // History holds at most 20 snapshots, so the 21st push drops the oldest.
            if (_undoStack.Count > 20)
                _undoStack.RemoveAt(0);

            return true;
        }

        public void Undo()
        {
            if (_shotViewController.Modifying)
            {
                _shotViewController.QuitModify(false);
                return;
            }
            if (_undoStack.Count > 0)
            {
                _filmChanged = true;
                // The current film is pushed onto redo, then the top undo snapshot itself becomes
                // the live film rather than a copy of it.
                _redoStack.Add(ctrl.Film.Clone());
                ctrl.Film = _undoStack[_undoStack.Count - 1];
                _undoStack.RemoveAt(_undoStack.Count - 1);
            }
        }

        public void Redo()
        {
            if (_shotViewController.Modifying)
            {
                _shotViewController.QuitModify(false);
                return;
            }
            if (_redoStack.Count > 0)
            {
                // The current film goes onto undo without clearing redo, then the top redo
                // snapshot becomes the live film.
                RecordUndo(false);
                ctrl.Film = _redoStack[_redoStack.Count - 1];
                _redoStack.RemoveAt(_redoStack.Count - 1);
            }
        }

        void ClearUndoStack()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        /// <summary>
        /// Back-button hook. It leaves at once when nothing changed; otherwise it shows a warning
        /// popup whose confirm action runs the callback.
        /// </summary>
        void OnTryLeave(Action callback)
        {
            if (_filmChanged)
            {
                LobbyManager.Instance.DisplayPopup(new PopupContext("exit replay editor", "exit replay editor warning",
                    PopupContext.Mode.Warning, true, null, () => callback?.Invoke()
                ));
            }
            else
            {
                callback?.Invoke();
            }
        }
    }


    [Serializable]
    public class VKeyFrame
    {
        /// <summary>
        /// Frames run at 90 per second, so frame 180 gives a Time of 2.0.
        /// </summary>
        [JsonIgnore]
        public float Time => frame / 90f;

        public int frame;
        public object value;
        public string debug;

        public VKeyFrame()
        {
        }

        public VKeyFrame(int f, object v)
        {
            frame = f;
            value = v;
            // The value must be non-null, because ToString is called on it to fill debug.
            debug = value.ToString();
        }

        /// <summary>
        /// The value object is passed along, not duplicated, so clones share values with the
        /// original keyframe.
        /// </summary>
        public VKeyFrame Clone()
        {
            return new VKeyFrame(frame, value);
        }
    }

    [Serializable]
    public class VShot
    {
        public int type;
        public int target, attached, noise;
        public List<VKeyFrame> keyframes = new List<VKeyFrame>();

        /// <summary>
        /// Range runs from the first keyframe to the last, in seconds, and throws on an empty
        /// keyframe list.
        /// </summary>
        [JsonIgnore]
        public Vector2 Range => new Vector2(
            keyframes[0].frame / 90f,
            keyframes[keyframes.Count - 1].frame / 90f
        );

        public VShot()
        {
        }

        /// <summary>
        /// A new shot starts with one keyframe at the given frame, holding the source's current
        /// value.
        /// </summary>
        public VShot(int time, IKeyFramed keyFramed)
        {
            type = keyFramed.Type;
            keyframes.Add(new VKeyFrame(time, keyFramed.CurrentValue));
        }

        public VShot Clone()
        {
            var s = new VShot();
            s.type = type;
            s.target = target;
            s.attached = attached;
            s.noise = noise;
            foreach (var k in keyframes)
                s.keyframes.Add(k.Clone());
            return s;
        }
    }

    [Serializable]
    public class VFilm
    {
        public List<VShot> shots = new List<VShot>();

        public VFilm()
        {
        }

        /// <summary>
        /// A new film starts with a single shot at frame 0.
        /// </summary>
        public VFilm(IKeyFramed keyFramed)
        {
            shots.Add(new VShot(0, keyFramed));
        }

        public VFilm Clone()
        {
            var f = new VFilm();
            foreach (var s in shots)
                f.shots.Add(s.Clone());
            return f;
        }
    }


    /// <summary>
    /// Keyframe source backed by this GameObject's transform. Each CurrentValue read returns a new
    /// KFTValues snapshot, and SendInput ignores its input.
    /// </summary>
    public class KeyFramedTransform : JMonoBehaviour, IKeyFramed
    {
        [SerializeField]
        int _type;
        public int Type => _type;

        public event Action OnChanged;

        public void SendInput(bool state)
        {
        }

        public object CurrentValue
        {
            get
            {
                KFTValues val = new KFTValues();
                val.Set(transform);
                return val;
            }
        }

        /// <summary>
        /// Position is blended linearly and rotation by spherical interpolation, so lerp 0 gives k1
        /// and 1 gives k2. Both values must be KFTValues.
        /// </summary>
        public void Interpolate(VShot shot, VKeyFrame k1, VKeyFrame k2, float lerp)
        {
            KFTValues v1 = (KFTValues)k1.value;
            KFTValues v2 = (KFTValues)k2.value;

            transform.position = Vector3.Lerp(v1.Position, v2.Position, lerp);
            transform.rotation = Quaternion.Slerp(v1.Rotation, v2.Rotation, lerp);
        }

        [Serializable]
        public struct KFTValues
        {
            /// <summary>
            /// p[0..2] hold position x, y, z and p[3..6] hold rotation x, y, z, w. Only this flat
            /// array is serialized, since Position and Rotation are excluded from JSON.
            /// </summary>
            public float[] p;

            public void Set(Transform t)
            {
                p = new float[7];

                p[0] = t.position.x;
                p[1] = t.position.y;
                p[2] = t.position.z;

                p[3] = t.rotation.x;
                p[4] = t.rotation.y;
                p[5] = t.rotation.z;
                p[6] = t.rotation.w;
            }

            [JsonIgnore]
            public Vector3 Position => new Vector3(p[0], p[1], p[2]);
            [JsonIgnore]
            public Quaternion Rotation => new Quaternion(p[3], p[4], p[5], p[6]);

            public override string ToString() => Position.ToString() + "/" + Rotation;
        }
    }
}
