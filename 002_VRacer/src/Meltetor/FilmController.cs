/*
 * Holds the edited film, a list of shots that each carry frame-numbered keyframes for one target
 * type, and turns replay time into states on the registered IKeyFramed targets. Time is converted
 * to frames at 90 per second. FindPreviousKey finds the key at or before a frame by scanning shots
 * and keys in order, so frames must rise across the whole film, and adjoining shots meet at a
 * shared frame. Editing calls add, split, merge and remove keys and shots around the current
 * replay time, update the selected shot and key indices, push the selected key to its target and
 * raise selection or film events. The film round-trips through Newtonsoft JSON with type names,
 * and loading falls back to a fresh film when nothing usable comes back.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Meltetor
{
    public class FilmController : JMonoBehaviour, IService, IFilmController
    {
        /// <summary>
        /// Frames per second used for every time-to-frame conversion; 1.5 s is frame 135.
        /// </summary>
        public const int fps = 90;

        public Dictionary<int, IKeyFramed> typeMap => _typemap;
        private IRaceReplayManager _replay;
        [Header("Debug")]
        [SerializeField] private int _selectedKeyIndex;
        [SerializeField] private int _selectedShotIndex;
        [SerializeField] private int _selectedFrame;

        [SerializeField] private VFilm _film;
        /// <summary>
        /// One target per keyframe type; a shot whose type has no entry is not applied to anything.
        /// </summary>
        private Dictionary<int, IKeyFramed> _typemap = new Dictionary<int, IKeyFramed>();

        public VFilm Film
        {
            get { return _film; }
            set
            {
                _film = value;
                // A newly assigned film resyncs the selection to the key at or before the current
                // replay time before listeners are notified.
                FindPreviousKey(_replay.Time, out _selectedShotIndex, out _selectedKeyIndex);
                _selectedFrame = SelectedKeyFrame.frame;
                NotifyFilmChanged();
            }
        }

        public IKeyFramed SelectedShotTarget => typeMap[SelectedShot.type];
        /// <summary>
        /// Both accessors return null when the stored index runs past its list.
        /// </summary>
        public VKeyFrame SelectedKeyFrame => SelectedShot == null || _selectedKeyIndex >= SelectedShot.keyframes.Count ? null : SelectedShot.keyframes[_selectedKeyIndex];
        public VShot SelectedShot => _film == null || _selectedShotIndex >= _film.shots.Count ? null : _film.shots[_selectedShotIndex];
        public event System.Action OnSelectionChanged;
        public event System.Action OnFilmChanged;
        public event System.Action OnSelectedKeyframeEdited;

        void Awake()
        {
            RegisterService();
        }

        private void OnEnable()
        {
            _replay = JServices.Get<IRaceReplayManager>();
            // With this subscription, every replay time change drives OnTimeChanged, which applies
            // the film to its targets.
            _replay.OnTimeChanged += OnTimeChanged;
        }

        private void OnDisable()
        {
            _replay.OnTimeChanged -= OnTimeChanged;
        }

        public void RegisterService()
        {
            JServices.Register<IFilmController>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IFilmController>(this);
        }

        public void AcceptInput(bool state)
        {
            foreach (var keyvalue in typeMap)
            {
                keyvalue.Value.SendInput(state);
            }
        }

        public void Clear()
        {
            _film = null;
            // Clearing the map also forgets every registered target, so targets have to register
            // again.
            typeMap.Clear();
            _selectedShotIndex = 0;
            _selectedKeyIndex = 0;
            _selectedFrame = 0;
        }

        public void CreateFilm()
        {
            // Setting _film at once gives RegisterKeyFramed a film to read while the coroutine
            // waits.
            _film = new VFilm();
            StartCoroutine(DoCreateFilm());
        }

        IEnumerator DoCreateFilm()
        {
            // Waits frame by frame until a target registers, since the default film is built from
            // one.
            while (typeMap.Count == 0)
            {
                yield return new WaitForEndOfFrame();
            }

            // Only the first entry the dictionary enumerates is used; the loop breaks after it.
            foreach (var kvalue in typeMap)
            {
                _film = new VFilm(kvalue.Value);
                OnSelectionChanged.Invoke();
                break;
            }
        }

        public void RegisterKeyFramed(IKeyFramed keyFramed)
        {
            // Registering the same Type again replaces the earlier target in the map.
            typeMap[keyFramed.Type] = keyFramed;
            if (_film.shots.Count > 0)
            {
                // When the film already has shots, the new target is set to the first key of the
                // first shot at progress 0.
                keyFramed.Interpolate(_film.shots[0], _film.shots[0].keyframes[0], _film.shots[0].keyframes[0], 0);
            }

            keyFramed.OnChanged += NotifyKeyFrameChanged;
        }

        public string SerializeFilm()
        {
            // A missing or shotless film gives null instead of JSON.
            if (_film == null || _film.shots.Count == 0)
            {
                return null;
            }

            // TypeNameHandling.All writes $type properties, which LoadFilm reads back with the
            // same setting.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                Formatting = Formatting.Indented
            };
            return JsonConvert.SerializeObject(_film, settings);
        }

        public void LoadFilm(string data)
        {
            JLog("Load film");
            _selectedShotIndex = 0;
            _selectedKeyIndex = 0;
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                Formatting = Formatting.Indented
            };

            try
            {
                // Deserialization only runs when every $type in the document passes
                // HasOnlyFilmTypes; otherwise _film keeps its previous value.
                if (HasOnlyFilmTypes(JToken.Parse(data)))
                {
                    _film = JsonConvert.DeserializeObject<VFilm>(data, settings);
                }
            }
            catch
            {
            }

            // Parse errors are swallowed, and whatever _film holds afterwards decides the path:
            // null or shotless builds a new film, otherwise playback restarts at time 0.
            if (_film == null || _film.shots.Count == 0)
            {
                CreateFilm();
            }
            else
            {
                _replay.Time = 0;
            }
        }

        private static bool HasOnlyFilmTypes(JToken token)
        {
            var container = token as JContainer;
            // A lone value such as a string has no descendants to check, so it passes.
            if (container == null) return true;
            foreach (var descendant in container.Descendants())
            {
                var property = descendant as JProperty;
                // Only properties named $type matter, and each must hold a string that resolves
                // through Type.GetType and passes IsFilmType; one failure rejects the whole
                // document.
                if (property == null || property.Name != "$type") continue;
                System.Type type = property.Value.Type == JTokenType.String
                    ? System.Type.GetType((string)property.Value, false)
                    : null;
                if (type == null || !IsFilmType(type)) return false;
            }

            return true;
        }

        private static bool IsFilmType(System.Type type)
        {
            // Arrays are judged by their element type.
            if (type.IsArray) return IsFilmType(type.GetElementType());
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                // A generic is accepted only when its definition comes from VFilm's assembly or
                // the System.Collections.Generic namespace and every type argument passes as well;
                // Dictionary<string, int> passes, while a generic from another namespace fails.
                if (definition.Assembly != typeof(VFilm).Assembly &&
                    definition.Namespace != "System.Collections.Generic") return false;
                foreach (var argument in type.GetGenericArguments())
                {
                    if (!IsFilmType(argument)) return false;
                }

                return true;
            }

            // Non-generic types pass when they are value types, string, or from VFilm's assembly;
            // a class such as System.Uri fails.
            return type.IsValueType || type == typeof(string) || type.Assembly == typeof(VFilm).Assembly;
        }

        public void SelectNextKey()
        {
            // If the replay has moved off the selected key, selection first snaps to the key at or
            // before the current time, and the step starts from there.
            if (!IsCurrentTimeSelectedKeyFrame)
            {
                FindPreviousKey(_replay.Time, out _selectedShotIndex, out _selectedKeyIndex);
            }

            // At the end of a shot the step crosses to the first key of the next shot; at the
            // film's very last key the selection stays put.
            if (IsLastKey(_selectedShotIndex, _selectedKeyIndex))
            {
                if (!IsLastShot(_selectedShotIndex))
                {
                    _selectedShotIndex++;
                    _selectedKeyIndex = 0;
                }
            }
            else
            {
                _selectedKeyIndex++;
            }

            NotifySelectedChanged();
        }

        public void SelectPreviousKey()
        {
            // Off a key, this only resyncs to the key at or before the current time; on a key it
            // moves back one, and from a shot's first key it crosses to the previous shot's last
            // key.
            if (!IsCurrentTimeSelectedKeyFrame)
            {
                FindPreviousKey(_replay.Time, out _selectedShotIndex, out _selectedKeyIndex);
            }
            else if (_selectedKeyIndex > 0)
            {
                _selectedKeyIndex--;
            }
            else if (_selectedShotIndex > 0)
            {
                _selectedShotIndex--;
                _selectedKeyIndex = SelectedShot.keyframes.Count - 1;
            }

            NotifySelectedChanged();
        }

        private void NotifyKeyFrameChanged()
        {
            if (OnSelectedKeyframeEdited != null)
                OnSelectedKeyframeEdited();
        }

        private void NotifySelectedChanged()
        {
            // The target gets the selected key at both ends with progress 1, so it shows exactly
            // that key's value.
            _selectedFrame = SelectedKeyFrame.frame;
            if (typeMap.ContainsKey(SelectedShot.type))
            {
                typeMap[SelectedShot.type].Interpolate(SelectedShot, SelectedKeyFrame, SelectedKeyFrame, 1);
            }

            if (OnSelectionChanged != null)
                OnSelectionChanged();
        }

        private void NotifyFilmChanged()
        {
            if (typeMap.ContainsKey(SelectedShot.type))
            {
                typeMap[SelectedShot.type].Interpolate(SelectedShot, SelectedKeyFrame, SelectedKeyFrame, 1);
            }

            if (OnFilmChanged != null)
                OnFilmChanged();
        }

        private bool IsCurrentTimeSelectedKeyFrame =>
            Mathf.Abs(Mathf.RoundToInt(_replay.Time * fps) - _selectedFrame) <= 1;

        private bool IsCurrentTimeAKeyFrame(out int shotIndex, out int keyIndex)
        {
            // Checks the key at or before the current frame, then the next key in the same shot,
            // each within one frame; 1.0 s is frame 90, so a key at 91 matches.
            int T = Mathf.RoundToInt(_replay.Time * fps);
            FindPreviousKey(_replay.Time, out shotIndex, out keyIndex);
            int f = _film.shots[shotIndex].keyframes[keyIndex].frame;
            if (Mathf.Abs(T - f) <= 1)
            {
                return true;
            }

            if (IsLastKey(shotIndex, keyIndex))
            {
                return false;
            }

            keyIndex += 1;
            f = _film.shots[shotIndex].keyframes[keyIndex].frame;
            if (Mathf.Abs(T - f) <= 1)
            {
                return true;
            }

            return false;
        }

        public void AddKeyFrame(IKeyFramed controlled)
        {
            // When the time is on the selected key, that key's value is overwritten instead of a
            // key being added.
            if (IsCurrentTimeSelectedKeyFrame)
            {
                // replace value at current key frame
                JLog("Replace Existing Key with" + controlled.CurrentValue);
                SelectedKeyFrame.value = controlled.CurrentValue;
                NotifySelectedChanged();
                return;
            }

            // Near some other key, that key is selected and the call repeats, which then lands in
            // the overwrite branch above.
            if (IsCurrentTimeAKeyFrame(out var targetShot, out var targetKey))
            {
                _selectedKeyIndex = targetKey;
                _selectedShotIndex = targetShot;
                _selectedFrame = SelectedKeyFrame.frame;
                AddKeyFrame(controlled);
                return;
            }

            // if we are at a keyframe, edit the current key
            if (IsCurrentTimeSelectedKeyFrame)
            {
                // replace value at current key frame
                JLog("Replace Existing Key with" + controlled.CurrentValue);
                SelectedKeyFrame.value = controlled.CurrentValue;
                NotifySelectedChanged();
                return;
            }

            // Otherwise we have to insert a new key frame

            int frame = Mathf.RoundToInt(_replay.Time * fps);
            // Otherwise the new key goes right after the key at or before the current frame, in
            // the same shot, so frames keep rising; the new key becomes the selection.
            FindPreviousKey(_replay.Time, out var shotIndex, out var keyIndex);
            var shot = _film.shots[shotIndex];
            var newKey = new VKeyFrame(frame, controlled.CurrentValue);

            if (IsLastKey(shotIndex, keyIndex))
            {
                shot.keyframes.Add(newKey);
            }
            else
            {
                shot.keyframes.Insert(keyIndex + 1, newKey);
            }

            _selectedShotIndex = shotIndex;
            _selectedKeyIndex = keyIndex + 1;
            NotifySelectedChanged();
        }

        public bool CanRemoveSelectedKey
        {
            get
            {
                // In the last shot any key but the first can go, and the single key of a later
                // shot can go by dropping that shot; in other shots the first and last keys are
                // shot boundaries, so only inner keys qualify.
                if (IsLastShot(_selectedShotIndex))
                {
                    return _selectedKeyIndex > 0 ||
                           (_film.shots[_selectedShotIndex].keyframes.Count == 1 && _selectedShotIndex > 0);
                }

                return _selectedKeyIndex > 0 && !IsLastKey(_selectedShotIndex, _selectedKeyIndex);
            }
        }

        /// <summary>
        /// Removes the selected key.
        /// </summary>
        public void RemoveSelectedKey()
        {
            if (!CanRemoveSelectedKey) return;

            bool requireRecalc = false;
            // Removing a key frame inside a shot
            if (!IsLastShot(_selectedShotIndex))
            {
                // An inner key of an earlier shot changes the interpolation around it, so the
                // whole film is re-applied through NotifyFilmChanged.
                SelectedShot.keyframes.RemoveAt(_selectedKeyIndex);
                requireRecalc = true;
            }
            // Removing the last frame of the selected shot
            // Removes the shot and selects the last key of the previous shot
            else if (SelectedShot.keyframes.Count == 1)
            {
                // A last shot with one key is dropped, and the key index is set to the previous
                // shot's key count, which the shared decrement turns into its last key: 3 keys
                // gives 3, then 2.
                _film.shots.RemoveAt(_film.shots.Count - 1);
                _selectedShotIndex -= 1;
                _selectedKeyIndex = SelectedShot.keyframes.Count;
                requireRecalc = false;
            }
            // Otherwise we delete a key in the middle
            else
            {
                // Removing the final key of the last shot leaves nothing after it to recalculate,
                // so only the selection is refreshed.
                requireRecalc = !IsLastKey(_selectedShotIndex, _selectedKeyIndex);
                SelectedShot.keyframes.RemoveAt(_selectedKeyIndex);
            }

            // Shared by all branches: the removed key's predecessor becomes the selection.
            _selectedKeyIndex -= 1;
            if (requireRecalc)
            {
                NotifyFilmChanged();
            }
            else
            {
                NotifySelectedChanged();
            }
        }

        public bool CanAddShot
        {
            get
            {
                if (IsCurrentTimeSelectedKeyFrame)
                {
                    if (_selectedKeyIndex == 0) return false; // can not add a shot exactly on the first key
                    // On a key, a shot can be added anywhere in the last shot or at any inner key,
                    // but not at the closing key of an earlier shot.
                    return (IsLastShot(_selectedShotIndex) || !IsLastKey(_selectedShotIndex, _selectedKeyIndex));
                }

                // Between keys, a shot can be added.
                return true;
            }
        }

        public bool CanRemoveShot => _selectedShotIndex > 0 && _film.shots.Count > 1;

        /// <summary>
        /// Adds a new shot, 
        /// If current time is on a key frame at last shot last key : Create new shot with the last value until the end
        /// If current time is on a key frame inside last shot or another shot : split the shot in two, creating a new key at the current time.
        /// If current time is between keys, looks for an existing key previously (hopefully at a lower time) and split the shot creating a new key.
        /// </summary>
        public void AddShot(IKeyFramed controlled)
        {
            if (!CanAddShot) return;
            if (IsCurrentTimeSelectedKeyFrame)
            {
                // if we are selecting the last key use the default behaviour and create a new Shot btw the end
                if (IsLastShot(_selectedShotIndex) && IsLastKey(_selectedShotIndex, _selectedKeyIndex))
                {
                    var lastKey = SelectedKeyFrame;
                    // The new shot copies the shot's settings through Clone and starts at the last
                    // key's frame and value, so it holds that value until the end.
                    var newShot = SelectedShot.Clone();

                    newShot.keyframes.Clear();
                    newShot.keyframes.Add(new VKeyFrame(lastKey.frame, lastKey.value));
                    _film.shots.Add(newShot);

                    _selectedShotIndex++;
                    _selectedKeyIndex = 0;
                }
                else
                {
                    if (_selectedKeyIndex == 0) return; // can not add a shot exactly on the first key
                    if (_selectedKeyIndex == SelectedShot.keyframes.Count - 1) return;
                    // otherwise we need to split selection in two shots
                    if (_selectedKeyIndex + 1 < SelectedShot.keyframes.Count - 1)
                    {
                        // add new shot at after selection
                        VShot _shotAfterInsert = new VShot();
                        _shotAfterInsert.type = SelectedShot.type;
                        for (int i = _selectedKeyIndex + 1; i < SelectedShot.keyframes.Count; ++i)
                        {
                            _shotAfterInsert.keyframes.Add(new VKeyFrame(SelectedShot.keyframes[i].frame,
                                SelectedShot.keyframes[i].value));
                        }

                        // The tail shot is inserted first, so the two-key shot inserted at the
                        // same index ends up ahead of it.
                        _film.shots.Insert(_selectedShotIndex + 1, _shotAfterInsert);
                    }
                    
                    VShot _shotBeforeInsert = SelectedShot.Clone();
                    _shotBeforeInsert.keyframes.Clear();
                    _shotBeforeInsert.keyframes.Add(new VKeyFrame(SelectedKeyFrame.frame, SelectedKeyFrame.value));
                    _shotBeforeInsert.keyframes
                        .Add(new VKeyFrame(SelectedShot.keyframes[_selectedKeyIndex + 1].frame,
                            SelectedShot.keyframes[_selectedKeyIndex + 1].value));
                    _film.shots.Insert(_selectedShotIndex + 1, _shotBeforeInsert);

                    // from current Selected Key-1
                    // remove all subsequent keys.
                    while (SelectedShot.keyframes.Count > _selectedKeyIndex + 1)
                    {
                        SelectedShot.keyframes.RemoveAt(_selectedKeyIndex + 1);
                    }

                    // Selection moves to the first key of the new two-key shot.
                    _selectedShotIndex++;
                    _selectedKeyIndex = 0;
                }
            }
            else
            {
                // Within one frame of a key, that key is selected and the call repeats through the
                // on-key branch.
                if (IsCurrentTimeAKeyFrame(out int targetShot, out int targetKey))
                {
                    _selectedKeyIndex = targetKey;
                    _selectedShotIndex = targetShot;
                    AddShot(controlled);
                    return;
                }

                // The shot is cut at the current frame: the new shot starts with a key there and
                // takes every later key from the shot holding the previous key, which gets a
                // closing key at the same frame and value, so the two shots meet there.
                VShot newShot = SelectedShot.Clone();
                newShot.keyframes.Clear();
                newShot.type = SelectedShot.type;
                int frame = Mathf.RoundToInt(_replay.Time * fps);
                var newKey = new VKeyFrame(frame, controlled.CurrentValue);
                newShot.keyframes.Add(newKey);
                FindPreviousKey(_replay.Time, out var shotIndex, out var keyIndex);

                var previousShot = _film.shots[shotIndex];
                // move on to first key of next shot
                keyIndex++;
                // move all subsequent keys to new shot
                while (keyIndex < previousShot.keyframes.Count)
                {
                    newShot.keyframes.Add(previousShot.keyframes[keyIndex]);
                    previousShot.keyframes.RemoveAt(keyIndex);
                }

                newKey = new VKeyFrame(frame, controlled.CurrentValue);
                previousShot.keyframes.Add(newKey);
                _film.shots.Insert(shotIndex + 1, newShot);
                _selectedShotIndex = shotIndex + 1;
                _selectedKeyIndex = 0;
            }

            NotifySelectedChanged();
        }

        public void RemoveShot()
        {
            if (!CanRemoveShot) return;
            if (_selectedShotIndex > 0)
            {
                var previousShot = _film.shots[_selectedShotIndex - 1];
                // Merging into the previous shot: it gets a closing key at the removed shot's last
                // frame, holding its own last value, so it now spans the removed shot's range.
                previousShot.keyframes.Add(new VKeyFrame(SelectedShot.keyframes[SelectedShot.keyframes.Count - 1].frame,
                    previousShot.keyframes[previousShot.keyframes.Count - 1].value));
                _film.shots.Remove(SelectedShot);
                _selectedShotIndex -= 1;
                // Count - 2 is the previous shot's old last key, just before the closing key added
                // above.
                _selectedKeyIndex = SelectedShot.keyframes.Count - 2;
            }
            else
            {
                _film.shots.Remove(SelectedShot);
                SelectedShot.keyframes.Insert(0, new VKeyFrame(0, SelectedShot.keyframes[0].value));
                _selectedKeyIndex = 0;
            }

            NotifySelectedChanged();
        }

        public void SetShotType(IKeyFramed controlled)
        {
            // Changing the type resets the shot: the first and last keys take the target's current
            // value and every inner key is removed, leaving at most two keys.
            if (SelectedShot.type == controlled.Type) return;
            SelectedShot.type = controlled.Type;
            SelectedShot.keyframes[0].value = controlled.CurrentValue;
            // if this was the last key, reset the last to see the new value
            if (SelectedShot.keyframes.Count > 1)
            {
                SelectedShot.keyframes[SelectedShot.keyframes.Count - 1].value = controlled.CurrentValue;
                bool recalc = false;
                while (SelectedShot.keyframes.Count > 2)
                {
                    SelectedShot.keyframes.RemoveAt(1);
                    recalc = true;
                }

                if (recalc)
                {
                    _selectedKeyIndex = 0;
                    NotifySelectedChanged();
                }
            }
        }

        private bool IsLastKey(int shotIndex, int keyIndex)
        {
            return keyIndex == _film.shots[shotIndex].keyframes.Count - 1;
        }

        private bool IsLastShot(int shotIndex)
        {
            return shotIndex == _film.shots.Count - 1;
        }

        private void OnTimeChanged()
        {
            // Nothing is applied without a film that has shots.
            if (_film == null || _film.shots.Count == 0) return;
            FindPreviousKey(_replay.Time, out int shotIndex, out int keyIndex);

            VShot shot = _film.shots[shotIndex];
            VKeyFrame frame = shot.keyframes[keyIndex];
            VKeyFrame next = IsLastKey(shotIndex, keyIndex) ? frame : shot.keyframes[keyIndex + 1];
            // Progress is the fraction of the way to the next key in the same shot: keys at 90 and
            // 180 with time 1.5 s (frame 135) give 0.5; on a shot's last key, next is the same key
            // and progress is 0.
            float progress = next.frame > frame.frame
                ? (_replay.Time * fps - frame.frame) / (next.frame - frame.frame)
                : 0;
            if (typeMap.ContainsKey(shot.type))
            {
                typeMap[shot.type].Interpolate(shot, frame, next, progress);
            }
        }

        private void FindPreviousKey(float time, out int shotIndex, out int keyIndex)
        {
            // Both indices stay -1 when the first key is already after the given frame.
            shotIndex = -1;
            keyIndex = -1;
            int T = Mathf.RoundToInt(time * fps);

            // Scanning stops at the first key past the frame, so this finds the last key at or
            // before it only while frames rise across shots in order; a shared boundary frame
            // resolves to the later shot's first key.
            for (int i = 0; i < _film.shots.Count; ++i)
            {
                for (int j = 0; j < _film.shots[i].keyframes.Count; ++j)
                {
                    if (_film.shots[i].keyframes[j].frame <= T)
                    {
                        shotIndex = i;
                        keyIndex = j;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
    }
}
