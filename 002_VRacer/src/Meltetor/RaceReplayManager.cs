/*
 * Plays back recorded races. Opponents come either from the race just run (PrepareReplay) or from
 * a saved file (LoadReplay); StartReplay spawns their bikes, and each FixedUpdate then steps them
 * from the shared TimeManager race clock, looping or jumping back inside ReplayRange. A coroutine
 * ranks the bikes by progress every frame until StopReplay. SaveReplay writes the opponents'
 * animations, liveries, pickups, context and film on a background job as a BinaryFormatter blob,
 * which is read back through a binder that admits only known types. The component registers itself
 * as the IRaceReplayManager service in Awake and unregisters on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meltetor;
using Newtonsoft.Json;
using UnityEngine;
using VRacer.DataModel;

namespace Meltetor
{
    public class RaceReplayManager : JMonoBehaviour, IService, IRaceReplayManager
    {
        /// <summary>
        /// Start and end of the looped section as fractions of Length (x start, y end). Setting it
        /// only raises a flag; OnRangeChanged fires on the next FixedUpdate.
        /// </summary>
        public Vector2 ReplayRange 
        {
            get => _replayRange;
            set
            {
                _replayRange = value;
                _rangeChanged = true;
            }
        }
        private Vector2 _replayRange = new Vector2(0, 1);

        public event Action<float> OnRatioChanged;
        
        public event Action OnTimeChanged;

        public event Action OnPostMove;

        public event Action OnReplayLoop;

        public event Action OnRangeChanged;
        
        public const string extension = ".replay";

        public AspectRatios Aspects => _aspects;
        private bool _rangeChanged;
        public BikeEngine replayTemplate;
        private GameContext _savedContext;
        private List<Opponent> _ranking = new List<Opponent>();
        [SerializeField] private List<Opponent> _replayOpponents = new List<Opponent>();
        [Header("Debug")]
        [SerializeField] private bool drawOpponentPath = false;

        /// <summary>
        /// Replays folder under Application.persistentDataPath, created on first access if it is
        /// missing.
        /// </summary>
        public string ReplayStoragePath
        {
            get
            {
                var path = $"{Application.persistentDataPath}/Replays";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public float Length => _length;
        public List<Opponent> ReplayOpponents => _replayOpponents;

        /// <summary>
        /// Seeking converts seconds to a whole fixed-step frame, rounding down: with fixedDeltaTime
        /// 0.02, 1.05 s becomes frame 52, which is 1.04 s.
        /// </summary>
        public float Time
        {
            get => Manager<TimeManager>.Instance.CurrentRaceTime;
            set
            {
                var frame = Mathf.FloorToInt(value / UnityEngine.Time.fixedDeltaTime);
                Manager<TimeManager>.Instance.ForceCurrentRaceFrameInt(frame);
                OnTimeChanged?.Invoke();
            }
        }
        /// <summary>
        /// Copy of the race clock, written every FixedUpdate while a TimeManager exists; nothing
        /// here reads it.
        /// </summary>
        [SerializeField] private float _currentTime;

        /// <summary>
        /// True as soon as opponents are prepared or loaded, even before StartReplay spawns them.
        /// </summary>
        public bool IsReplay => _replayOpponents.Count > 0;

        public bool ReplayStarted => _replayStarted;

        public float ReplayStartTime => _replayStartTime;

        /// <summary>
        /// Entry of _aspects.aspect picked by SetAspect, so the index must be in range of that
        /// collection.
        /// </summary>
        public float Ratio => _aspects.aspect[_aspectIndex];

        /// <summary>
        /// Setting the speed also resets Unity's timeScale to 1; playback runs at
        /// Timer.animationSpeed = speed × modifier, e.g. 2 × 0.5 = 1.
        /// </summary>
        public float Speed
        {
            get => _replaySpeed;
            set
            {
                UnityEngine.Time.timeScale = 1f;
                _replaySpeed = value;
                Timer.animationSpeed = _replaySpeed * _speedModifier;
            }
        }
        [SerializeField] private float _replaySpeed = 1f;

        /// <summary>
        /// Scales Speed without changing it, using the same product for Timer.animationSpeed.
        /// </summary>
        public float SpeedModifier
        {
            get => _speedModifier;
            set
            {
                _speedModifier = value;
                Timer.animationSpeed = _replaySpeed * _speedModifier;
            }
        }
        [SerializeField] private float _speedModifier = 1f;
        [SerializeField] private AspectRatios _aspects;
        private int _aspectIndex = 0;

        private void Awake()
        {
            RegisterService();
        }

        private IFilmController _film;
        private float _length;
        private bool _replayStarted;
        private float _replayStartTime;

        void Start()
        {
            _film = JServices.Get<IFilmController>();
        }

        public void RegisterService()
        {
            JServices.Register<IRaceReplayManager>(this);
        }

        void OnDestroy()
        {
            JServices.Unregister<IRaceReplayManager>(this);
        }

        /// <summary>
        /// Drives playback in fixed steps only after StartReplay and while opponents exist.
        /// </summary>
        void FixedUpdate()
        {
            if (_replayStarted && IsReplay)
            {
                // A speed of zero or less stops the clock, yet bikes are still processed below, so
                // a paused replay keeps updating in place.
                if (Timer.animationSpeed > 0)
                {
                    Manager<TimeManager>.Instance.FixedUpdateTimer();
                    OnTimeChanged?.Invoke();
                }

                RefreshState();

            }

            if (_rangeChanged)
            {
                OnRangeChanged?.Invoke();
                _rangeChanged = false;
            }

            // Guarded because the TimeManager may not exist, e.g. while the scene is shutting
            // down.
            if (Manager<TimeManager>.Exists)
            {
                _currentTime = Manager<TimeManager>.Instance.CurrentRaceTime;
            }
        }

        void OnDrawGizmos()
        {
            if (drawOpponentPath)
            {
                foreach (var opponent in ReplayOpponents)
                {
                    opponent.DrawDebug();
                }
            }
        }

        /// <summary>
        /// Raises OnRatioChanged with the new aspect value so listeners can reframe.
        /// </summary>
        public void SetAspect(int index)
        {
            _aspectIndex = index;
            OnRatioChanged?.Invoke(Ratio);
        }

        /// <summary>
        /// Moves every active replay bike one step and replays pickups, then checks the range end.
        /// When the end is reached and x is 0, the whole replay restarts: lap timer, pickups,
        /// opponent animations and progress are reset and OnReplayLoop fires. Otherwise the clock
        /// seeks back to the range start, e.g. Length 60 with range (0.25, 0.75) jumps back to 15 s
        /// whenever the clock reaches 45 s.
        /// </summary>
        void RefreshState()
        {
            for (int i = 0; i < _replayOpponents.Count; i++)
            {
                var bike = _replayOpponents[i].bike;
                // Bikes that are missing or inactive in the hierarchy are skipped but keep their
                // place in the list.
                if (bike != null && bike.gameObject.activeInHierarchy)
                {
                    bike.Process();
                    bike.DoMove();
                }
            }

            Manager<PickupManager>.Instance.Replay();

            if (Manager<TimeManager>.Instance.CurrentRaceTime >= _replayRange.y * _length)
            {
                if (_replayRange.x == 0)
                {
                    Manager<TimeManager>.Instance.StartLapTimer();
                    Manager<PickupManager>.Instance.Cleanup();
                    for (int i = 0; i < _replayOpponents.Count; i++)
                    {
                        _replayOpponents[i].Rewind();
                        _replayOpponents[i].bike.progress.Reset();
                    }

                    Manager<PickupManager>.Instance.ResetReplay();

                    OnReplayLoop?.Invoke();
                }
                else
                {
                    // Going through the Time setter also raises OnTimeChanged.
                    Time = _replayRange.x * _length;
                }
            }

            // Raised every step, after all bikes have moved and the range is handled.
            OnPostMove?.Invoke();
        }

        /// <summary>
        /// Rebuilds the replay opponents from the race's opponents, taking each one's RecordAnim
        /// when present and its Replay otherwise. The skin falls back first to the animation's own
        /// skin, then to a default BikeSkin. Pickups are re-enabled and the lap timer cancelled; no
        /// bikes are spawned until StartReplay.
        /// </summary>
        public void PrepareReplay()
        {
            foreach (var instance in PickupController.AllPickups)
            {
                instance.SetActive(true);
            }

            this._replayOpponents = new List<Opponent>();

            Manager<TimeManager>.Instance.CancelLapTimer();

            foreach (var o in Manager<OpponentManager>.Instance.RaceOpponents)
            {
                var opp = new Opponent(o.name, false,
                    o.RecordAnim != null ? o.RecordAnim : o.Replay,
                    Vector3.zero, Quaternion.identity);
                opp.skin = o.skin;
                opp.playerdID = o.playerdID;
                if (opp.skin == null)
                {
                    opp.skin = opp.Replay.Skin;
                }

                if (opp.skin == null)
                {
                    Debug.Log("null skin" + o.RecordAnim + " " + o.Replay);
                    opp.skin = new BikeSkin();
                }

                opp.type = BikeEngine.BikeType.Replay;

                _replayOpponents.Add(opp);
            }
        }

        /// <summary>
        /// _replayStartTime is stamped even when there is nothing to play, in which case null is
        /// returned. Length comes from the first opponent's animation. A second call while a replay
        /// runs only returns the first opponent. Each opponent is rewound, spawned from
        /// replayTemplate at its animation's pose at time 0, driven by the BikeRecorder replay
        /// controller, and given progress tracking sized by Track.TrackInfo.Count and the context's
        /// lap count.
        /// </summary>
        public Opponent StartReplay()
        {
            _replayStartTime = UnityEngine.Time.time;
            
            if (_replayOpponents == null || _replayOpponents.Count == 0) return null;
            _length = _replayOpponents[0].AnimationLength;

            if (_replayStarted) return _replayOpponents[0];
            _replayStarted = true;

            _ranking.Clear();
            foreach (var opponent in _replayOpponents)
            {
                _ranking.Add(opponent);
                opponent.Replay.Rewind();
                var data = opponent.Replay.Evaluate(0);
                opponent.startPosition = data.Position;
                opponent.startRotation = data.Rotation;
                opponent.Spawn(replayTemplate);
                opponent.bike.currentType = opponent.type;
                opponent.bike.Controller = opponent;
                opponent.bike.isReplayAtStart = true;
                opponent.bike.ExternalController = Manager<BikeRecorder>.Instance.Replay;

                opponent.bike.progress.Init(
                    Globals.Track.TrackInfo.Count,
                    Globals.GameContext.lapCount,
                    new List<float>());
            }

            if (Globals.Track != null)
            {
                Globals.Track.ScalePickups(true);
            }

            // Pickups are switched into replay mode only outside multiplayer.
            if (Globals.GameType != GameType.MultiPlayer)
            {
                Manager<PickupManager>.Instance.CurrentState = PickupManager.State.Replay;
            }

            StartCoroutine(DoStartReplay());
            return _replayOpponents[0];
        }

        /// <summary>
        /// Waits one end of frame after spawning before setting the bikes running and starting the
        /// lap timer, then loops once per frame until StopReplay stops all coroutines.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> DoStartReplay()
        {
            yield return Globals.waitForEndOfFrame;

            foreach (var opponent in _replayOpponents)
            {
                opponent.bike.CurrentMode = SpeedMode.Running;
            }

            Manager<PickupManager>.Instance.Cleanup();
            Manager<TimeManager>.Instance.StartLapTimer();

            while (true)
            {
                // Sorts by progress.Full, highest first. Only visible bikes get their progress
                // updated and a rank, so ranks stay consecutive: with three bikes and the middle
                // one hidden, the others get 1 and 2.
                _ranking.Sort((x, y) => y.bike.progress.Full.CompareTo(x.bike.progress.Full));

                var currentPos = 1;
                for (int j = 0; j < _ranking.Count; j++)
                {
                    if (_ranking[j].bike.Visible)
                    {
                        _ranking[j].bike.progress.Update();
                        _ranking[j].rankInRace = currentPos++;
                    }
                }

                yield return Globals.waitForEndOfFrame;
            }
        }

        /// <summary>
        /// Undoes StartReplay: pickups back to normal scale and state, the main camera restored for
        /// RefreshWhenInView, lap timer cancelled, ranking coroutine stopped and opponents
        /// disposed. After the list is cleared IsReplay is false.
        /// </summary>
        public void StopReplay()
        {
            Globals.Track.ScalePickups(false);
            Manager<PickupManager>.Instance.Cleanup();
            Manager<PickupManager>.Instance.CurrentState = PickupManager.State.None;
            RefreshWhenInView.mainView = Globals.Camera;
            Manager<TimeManager>.Instance.CancelLapTimer();

            _replayStarted = false;

            StopAllCoroutines();

            foreach (var opponent in _replayOpponents)
            {
                opponent.Dispose();
            }

            _replayOpponents.Clear();
        }

        /// <summary>
        /// The callback, when given, receives the success flag set by SaveJob.
        /// </summary>
        public void SaveReplay(Action<bool> callback = null)
        {
            StartCoroutine(DoSave(callback));
        }

        IEnumerator<WaitForEndOfFrame> DoSave(Action<bool> callback = null)
        {
            // The file name carries game mode, track name and local time to the minute, so two
            // saves of the same mode and track within one minute get the same name.
            var path = $"{ReplayStoragePath}/{Globals.GameContext.gameMode} - {Globals.TrackName} - {DateTime.Now.ToString("MM-dd-yyyy HH-mm")}{extension}";
            var data = new ReplayData();

            // A loaded replay is written back to the file it came from, reusing its data; SaveJob
            // still refreshes the film.
            if (_loaded != null)
            {
                data = _loaded;
                path = _lastLoadedPath;
                JobManager.Schedule(new SaveJob(data, path, _film, callback));
            }
            else
            {
                foreach (var opponent in _replayOpponents)
                {
                    // One PlayerData per opponent, holding its animation, name, id and compressed
                    // livery, with a frame's wait after each so the work is spread out.
                    data.replays.Add(new PlayerData(opponent.ReplayAnim, opponent.name, opponent.playerdID, JServices.Get<Livery.ILiveryService>().GetLiveryCompressed(opponent.skin, opponent.name)));
                    yield return Globals.waitForEndOfFrame;
                }
                data.entries = Manager<PickupManager>.Instance.entries;
                data.ctx = Globals.GameContext;

                JobManager.Schedule(new SaveJob(data, path, _film, callback));
            }
            
        }

        string _lastLoadedPath;
        ReplayData _loaded;
        [SerializeField] private bool loadFilm;

        /// <summary>
        /// The game context in place before the first load is kept so UnloadReplay can restore it;
        /// later loads don't replace it. If the file can't be read as ReplayData the method returns
        /// after setting only _lastLoadedPath and _loaded. Otherwise pickups are loaded and
        /// re-enabled, the global context replaced by the saved one, and opponents rebuilt from
        /// each PlayerData with its livery.
        /// </summary>
        [ContextMenu("LoadReplay")]
        public void LoadReplay(string path)
        {
            if (_savedContext == null)
            {
                _savedContext = Globals.GameContext;
            }

            _lastLoadedPath = path;
            _loaded = ReplayData.Deserialize(System.IO.File.ReadAllBytes(path));
            if (_loaded == null) return;
            Manager< PickupManager>.Instance.LoadReplay(_loaded);

            foreach (var pickup in PickupController.AllPickups)
            {
                pickup.SetActive(true);
            }

            Manager<Globals>.Instance.gameContext = _loaded.ctx;

            this._replayOpponents = new List<Opponent>();

            Manager<TimeManager>.Instance.CancelLapTimer();

            foreach (var play in _loaded.replays)
            {
                var opp = new Opponent(play.name, false,
                    play.Animation,
                    Vector3.zero, Quaternion.identity);
                var skin = new BikeSkin();
                skin.ReadSharedLivery(play.livery);
                opp.skin = skin;
                opp.playerdID = play.playerId;
                opp.type = BikeEngine.BikeType.Replay;

                _replayOpponents.Add(opp);
            }

            _length = _replayOpponents[0].AnimationLength;

            // The saved film is used only when present and loadFilm is set; otherwise a new film
            // is created.
            if (!String.IsNullOrEmpty(_loaded.film) && loadFilm)
            {
                JServices.Get<IFilmController>().LoadFilm(_loaded.film);
            }
            else
            {
                JServices.Get<IFilmController>().CreateFilm();
            }
        }

        /// <summary>
        /// Forgets the loaded data, so the next save creates a new file, clears the film and puts
        /// back the context kept by the first LoadReplay.
        /// </summary>
        public void UnloadReplay()
        {
            _loaded = null;
            JServices.Get<IFilmController>().Clear();
            if (_savedContext != null)
            {
                Manager<Globals>.Instance.gameContext = _savedContext;
            }

            _savedContext = null;
        }

        /// <summary>
        /// Background job for SaveReplay: Run serializes the film into the data and writes the
        /// file, and Complete hands the result to the callback. Any exception in Run is logged and
        /// leaves _success false.
        /// </summary>
        public class SaveJob : JobBase, IJob
        {
            private ReplayData _data;
            private string _path;
            private bool _success;
            private Action<bool> _callback;
            private IFilmController _film;

            public void Complete()
            {
                this._callback?.Invoke(_success);
            }

            public void Run()
            {
                try
                {
                    _data.film = _film.SerializeFilm();

                    System.IO.File.WriteAllBytes(_path, _data.Serialize());
                    
                    _success = true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

               
            }

            public SaveJob(RaceReplayManager.ReplayData data, string path, IFilmController film, Action<bool> callback)
            {
                _film = film;
                _path = path;
                _data = data;
                _callback = callback;
            }
        }

        /// <summary>
        /// Whole saved replay: one PlayerData per bike, the game context, pickup entries and the
        /// serialized film.
        /// </summary>
        [Serializable]
        public class ReplayData
        {
            public List<PlayerData> replays = new List<PlayerData>();

            public GameContext ctx;
            public List<ReplayPickupItem> entries = new List<ReplayPickupItem>();
            public string film;
            
            public byte[] Serialize()
            {
                var stream = new System.IO.MemoryStream();
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                serializer.Serialize(stream, this);
                return stream.ToArray();
            }

            /// <summary>
            /// Returns null after logging a warning on any failure, including a type ReplayBinder
            /// rejects.
            /// </summary>
            public static ReplayData Deserialize(byte[] array)
            {
                try
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(array);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    serializer.Binder = new ReplayBinder();
                    var t1 = serializer.Deserialize(stream);
                    stream.Close();
                    return t1 as ReplayData;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("error reading anim : " + e.Message);
                }

                return null;
            }

            /// <summary>
            /// Resolves each type named in the stream and throws SerializationException if it can't
            /// be found or isn't allowed, which stops deserialization.
            /// </summary>
            private sealed class ReplayBinder : System.Runtime.Serialization.SerializationBinder
            {
                public override Type BindToType(string assemblyName, string typeName)
                {
                    var type = Type.GetType($"{typeName}, {assemblyName}");
                    if (type == null || !IsAllowed(type))
                    {
                        throw new System.Runtime.Serialization.SerializationException("Unexpected type in replay data: " + typeName);
                    }
                    return type;
                }

                /// <summary>
                /// Arrays check their element type, and closed generics check their definition and
                /// every argument, e.g. List&lt;PlayerData&gt; passes because List&lt;&gt; is
                /// listed and PlayerData is in this assembly. Otherwise accepted are types from the
                /// assemblies of ReplayData, GameContext, ReplayPickupItem and Vector3, primitives,
                /// enums, a few system value types, the listed collection definitions and the
                /// EqualityComparer types in System.Collections.Generic.
                /// </summary>
                private static bool IsAllowed(Type type)
                {
                    if (type.IsArray) return IsAllowed(type.GetElementType());
                    if (type.IsGenericType && !type.IsGenericTypeDefinition)
                        return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                    var asm = type.Assembly;
                    if (asm == typeof(ReplayData).Assembly || asm == typeof(GameContext).Assembly
                        || asm == typeof(ReplayPickupItem).Assembly || asm == typeof(Vector3).Assembly)
                        return true;
                    if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                        || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                        return true;
                    return type == typeof(List<>) || type == typeof(Dictionary<,>) || type == typeof(KeyValuePair<,>)
                        || type == typeof(HashSet<>) || type == typeof(Nullable<>)
                        || (type.Namespace == "System.Collections.Generic" && type.Name.Contains("EqualityComparer"));
                }
            }
        }

        [Serializable]
        public class PlayerData
        {
            /// <summary>
            /// Animation bytes produced by BikeAnimationController.Encode; this, not the decoded
            /// controller, is what gets saved.
            /// </summary>
            public byte[] compressedAnim;
            
            public string name;
            public int playerId;
            /// <summary>
            /// Decoded from compressedAnim on first use and cached; the cache is kept out of both
            /// binary and JSON serialization.
            /// </summary>
            [JsonIgnore]
            public BikeAnimationController Animation
            {
                get
                {
                    if (_anim == null)
                    {
                        _anim = BikeAnimationController.Decode(compressedAnim);
                    }

                    return _anim;
                }
            }
            [NonSerialized]
            private BikeAnimationController _anim;
            public string livery;

            public PlayerData()
            {
            }

            /// <summary>
            /// compressedAnim is filled in by the callback that anim.Encode invokes.
            /// </summary>
            public PlayerData(BikeAnimationController anim, string name, int id, string livery)
            {
                this.name = name;
                playerId = id;
                this.livery = livery;
                

                anim.Encode((x) =>
                {
                    compressedAnim = x;
                });
            }
        }
    }
}
