/*
 * Runs the mine-attack mode on a looping track. On enable it resets spawned objects, gives the
 * main bike a machine gun, starts a countdown and places the first checkpoint. Each frame it
 * spawns a gate or mine wave a set number of segments ahead of the bike, retires pickups the bike
 * has left behind, checks the checkpoint, recomputes the score and refills ammo. Gate and wall
 * crossings and mine shots arrive as events and feed two combo multipliers, the bike-improvement
 * level and the countdown. Segment indices wrap modulo _totalSegmentCount, which Clear sets, so
 * OnEnable must run before Update.
 */
using FMOD;
using FMODUnity;
using Meltetor.StateMachines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MineAttackRaceState : JMonoSingleton<MineAttackRaceState>, IMineAttackScoreProvider
{
    /// <summary>
    /// Leaves one second on the countdown: the delta is minus the remaining time plus one, so 37 s
    /// left adds -36. It is also subscribed to the bike's OnOutOfEnergy in OnEnable.
    /// </summary>
    [ContextMenu("TestOutOfEnergy")]
    void OnOutOfEnergy()
    {
        TimeManager.Instance.IncreaseCountDownTimer(-TimeManager.Instance.CountDownTime+1);
    }

    /// <summary>
    /// Countdown callback given to StartCountDownTimer. It marks the race valid, stops keeping the
    /// empty weapon, removes the checkpoint marker and ends the bike's race before the "game" state
    /// machine advances.
    /// </summary>
    void OnTimeEllapsed()
    {
        Globals.GameContext.raceValid = true;
        Globals.MainBike.PickupController.keepWeaponWhenEmpty = false;
        if (_checkPointGizmo != null)
        {
            Destroy(_checkPointGizmo.gameObject);
        }
        Globals.MainBike.EndOfRace(Opponent.EndOfRaceMode.CrossFinishLine);
        JMonoSingleton<StateManager>.Instance.GetStateMachine("game").SetNextState();
    }

    public MineAttackSettings settings;

    public GearSettingsData _250;
    public GearSettingsData _600;

    public GearSettingsData gearSettingsDebug;

    private float _refill;
    private BikePickupController _ctrl;

    public float _nextGateLengthFromStartLine;
    public float progressFromStartLineInMeters = 0;

    [SerializeField]
    private int _bikeImprovement = 0;

    /// <summary>
    /// Setting this always reapplies gear settings, even for the same value. The value is clamped
    /// to 0..10, and the bike's gear settings are lerped between the _250 and _600 data by
    /// level/10. Track speed is rebuilt from them and listeners get that fraction. For example 13
    /// clamps to 10 (fraction 1), and 1 minus 3 clamps to 0.
    /// </summary>
    public int BikeImprovement {
        get { return _bikeImprovement; }
        set {
            _bikeImprovement = Mathf.Clamp(value, 0, BikeImprovementMax);
            gearSettingsDebug = Globals.MainBike.Gears.gearSettings;
            Globals.MainBike.Gears.gearSettings.Lerp(_250, _600, _bikeImprovement * 1f / BikeImprovementMax);
            Globals.Track.BuildSpeedFromGearSettings(Globals.MainBike.Gears.gearSettings);
            OnBikePowerChanged?.Invoke(BikeImprovement * 1f / BikeImprovementMax);
        }
    }

    public int BikeImprovementMax => 10;

    public Transform checkpointTemplate;
    public Transform greenGateFx;
    public Transform redGateFx;
    private Transform _greenGateFx;
    private Transform _redGateFx;
    public Meltetor.MineFx onCheckPointFx;
    public Meltetor.MineFx onGateFx;
    public Meltetor.MineFx onWallFx;

    [SerializeField]
    private int _droneHit = 0;
    [SerializeField]
    private int _consecutiveGateHit = 0;
    [SerializeField]
    private int _gateScore = 0;
    [SerializeField]
    private int _droneScore = 0;
    [SerializeField]
    private int _totalScore = 0;
    public event System.Action<int> OnAdditionalTime;
    public event System.Action<int> OnAdditionalScore;
    public event System.Action<int> OnGateComboChanged;
    public event System.Action<int> OnMineComboChanged;
    public event System.Action<float> OnBikePowerChanged;
    public int TotalScore => _totalScore;
    /// <summary>
    /// Goal score for the medal returned by TargetMedal.
    /// </summary>
    public int TargetScore => Globals.GameContext.challengeGoals[TargetMedal];

    /// <summary>
    /// Checks goals[1] before goals[2]: with goals[1]=5000 and goals[2]=2000, a score of 3000 gives
    /// 1 and 6000 gives 0.
    /// </summary>
    public int TargetMedal
    {
        get
        {
            if (_totalScore >= Globals.GameContext.challengeGoals[1])
                return 0;

            if (_totalScore >= Globals.GameContext.challengeGoals[2])
                return 1;
                
            return 2;
        }
    }

    /// <summary>
    /// Kept in spawn order; DetectPassedPickups only looks at index 0, so the oldest entry must be
    /// the nearest one behind the bike.
    /// </summary>
    private List<GameObject> _garbageGates = new List<GameObject>();
    private List<GameObject> _garbageMines = new List<GameObject>();
    private List<NeonDrone> _droneGarbage = new List<NeonDrone>();
    private int _spawnGateCounter = 0;
    private int _spawnedGates = 0;
    private int _checkpointCount = 0;
    private bool _shipIsBeforeCheckpoint = true;
    private float _lastSpawnTime;
    private Transform _checkPointGizmo;
    private float _checkpointLengthFromStartline;

    [SerializeField]
    private int hint = -1;

    /// <summary>
    /// Track segment where the next gate or mine wave goes; Update spawns once the look-ahead
    /// segment passes it.
    /// </summary>
    [SerializeField]
    private int _nextSpawnSegment = 10;

    public int segmentsAhead = 10;

    /// <summary>
    /// Minimum race-line radius over the window of curvatureSafetySegmentCount+1 segments that
    /// CheckCurvatureForNextSpawn scans before a spawn point.
    /// </summary>
    public float minRadiusForSpawning = 200;

    public int curvatureSafetySegmentCount = 10;

    private float _lastCheckpointTime;

    private int[] _challengeGoals;

    [SerializeField]
    private float _debugSpacing;
    [SerializeField]
    private float _debugExtraTime;


    private float _previousTime;

    public List<NeonDrone> Drones => _droneGarbage;



    /// <summary>
    /// Outside MineAttack the component switches itself off, and OnDisable then skips its teardown
    /// too. Clear runs first because it sets _totalSegmentCount, which later steps rely on.
    /// </summary>
    public void OnEnable()
    {
        if (Globals.GameMode != GameMode.MineAttack)
        {
            gameObject.SetActive(false);
            return;
        }

        Clear();
        _250 = Globals.GearSettingsList[0];
        _600 = Globals.GearSettingsList[2];

        // Each combo is cloned from settings, and its score and combo events are forwarded through
        // this class's own events.
        _gateCombo = settings.gateComboMultiplier.Clone();
        _mineCombo = settings.mineComboMultiplier.Clone();

        _gateCombo.OnAdditionalScore += (x) => OnAdditionalScore?.Invoke(x);
        _mineCombo.OnAdditionalScore += (x) => OnAdditionalScore?.Invoke(x);

        _gateCombo.OnComboChanged += (x) => OnGateComboChanged?.Invoke(x);
        _mineCombo.OnComboChanged += (x) => OnMineComboChanged?.Invoke(x);

        _checkpointLengthFromStartline = 0;
        _shipIsBeforeCheckpoint = false;

        // Both writes run the setter in full; the result is level 0 with the _250 settings applied
        // and the track speed rebuilt.
        BikeImprovement = 1;
        BikeImprovement = 0;

        _previousTime = 0;
        progressFromStartLineInMeters = 0;
        _spawnedGates = 0;
        _spawnGateCounter = 0;
        _checkpointCount = 0;

        _ctrl = Globals.MainBike.PickupController;

        enabled = true;

        MissileBase.onPlayerMissileHitMine += OnShotMine;
        PickupManager.Instance.OnCrossGate += OnHitGate;
        PickupManager.Instance.OnCrossWall += OnCrossWall;
        // keepWeaponWhenEmpty is set here for the race and cleared again in OnTimeEllapsed and
        // OnDisable.
        PickupManager.Instance.CollectPickup(Globals.MainBike, Pickup.MachineGun, null);

        _ctrl.keepWeaponWhenEmpty = true;
        _ctrl.totalAmmo = settings.totalAmmo;
        _ctrl.ammo = _ctrl.totalAmmo;

        _nextGateLengthFromStartLine = 100;

        TimeManager.Instance.StartCountDownTimer(settings.countdownTime, OnTimeEllapsed);
        // The returned max-speed time for the first stretch is what OnCheckPoint compares the real
        // time against.
        _timeAtMaxSpeed = SpawnCheckpoint();

        Globals.MainBike.PickupController.OnOutOfEnergy += OnOutOfEnergy;


        // Effect instances start inactive; OnHitGate and OnCrossWall switch them on and Clear
        // destroys them.
        _greenGateFx = Instantiate(greenGateFx);
        _greenGateFx.gameObject.SetActive(false);
        _redGateFx = Instantiate(redGateFx);
        _redGateFx.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets per-race state and removes spawned gates, drones and gate effects, and hides every
    /// pooled neon coin (mines are neon coins). First spawn segment is segmentsAhead+10, i.e. 20
    /// with the default of 10.
    /// </summary>
    private void Clear()
    {
        _lastCheckpointTime = 0;
        _totalSegmentCount = Globals.Track.TrackInfo.Count;
        _nextSpawnSegment = segmentsAhead + 10;
        hint = -1;
        StopAllCoroutines();
        foreach (GameObject go in _garbageGates)
        {
            Destroy(go);
        }

        _garbageGates.Clear();

        foreach (NeonDrone drone in _droneGarbage)
        {
            Destroy(drone.gameObject);
        }

        PickupManager.Instance.NeonCoinsPool.HideAll();

        _droneGarbage.Clear();
        if (_redGateFx)
        {
            Destroy(_redGateFx.gameObject);
        }
        if (_greenGateFx)
        {
            Destroy(_greenGateFx.gameObject);
        }
    }

    /// <summary>
    /// Undoes OnEnable's subscriptions and timer under the same game-mode guard.
    /// </summary>
    protected override void OnDisable()
    {
        if (Globals.GameMode != GameMode.MineAttack)
            return;

        Clear();

        TimeManager.Instance.StopCountDownTimer();
        Globals.MainBike.PickupController.keepWeaponWhenEmpty = false;
        PickupManager.Instance.OnCrossGate -= OnHitGate;
        PickupManager.Instance.OnCrossWall -= OnCrossWall;
        MissileBase.onPlayerMissileHitMine -= OnShotMine;
        if (_checkPointGizmo != null)
        {
            Destroy(_checkPointGizmo.gameObject);
        }
        Globals.MainBike.PickupController.OnOutOfEnergy -= OnOutOfEnergy;
    }

    private void Update()
    {
        progressFromStartLineInMeters = Globals.MainBike.progress.ProgressFromStartLineInMeters;

        // The previous nearest segment is passed back as a hint for the search.
        hint = Globals.Track.NearestTrackSegment(Globals.MainBike.transform.position, hint);
        ahead = (hint + segmentsAhead) % _totalSegmentCount;
        // The difference is folded into about ±half the lap so wraparound works: with 400
        // segments, ahead=5 and next=395 gives -390, then +400 = 10, so a spawn happens.
        int d = ahead - _nextSpawnSegment;
        for (; d > _totalSegmentCount / 2; d -= _totalSegmentCount) ;
        for (; d < -_totalSegmentCount / 2; d += _totalSegmentCount) ;

        // At most one gate or wave is spawned per frame.
        if (d > 0)
        {
            // A mine wave never follows another mine wave directly.
            if (!_lastSpawnWasMine && UnityEngine.Random.value < settings.mineWaveProbability.Value())
            {
                SpawnMineWave();
            }
            else
            {
                SpawnGate();
            }
        }

        DetectPassedPickups();
        DetectPassedCheckpoint();

        // Score is both combo scores plus whole points for race time: 30.5 s at 10 points per
        // second adds 305.
        _totalScore = _gateCombo.Score + _mineCombo.Score + Mathf.FloorToInt(TimeManager.Instance.CurrentRaceTime * settings.pointsPerSecond);

        Globals.ScoreDetails.gateCombo = _gateCombo.Score;
        Globals.ScoreDetails.mineCombo = _mineCombo.Score;
        // Race time is stored in milliseconds.
        Globals.ScoreDetails.time = Mathf.FloorToInt(TimeManager.Instance.CurrentRaceTime * 1000);

        WeaponRefill();

        CountDownWarning();
    }

    private bool _lastSpawnWasMine = false;

    /// <summary>
    /// Places mineCount mines segmentsBetweenMines apart, then leaves a gate gap. With next=100, 3
    /// mines, spacing 2 and gap 20: mines at 100, 102 and 104, and next ends at 126 before the
    /// curvature check.
    /// </summary>
    private void SpawnMineWave()
    {
        _lastSpawnWasMine = true;
        int mineCount = settings.mineWaveCount.IntValue();
        int segmentsBetweenMines = settings.segmentsBetweenMines.IntValue();
        int segmentsBetweenGates = settings.segmentsBetweenGates.IntValue();

        for (int i = 0; i < mineCount; i++)
        {
            SpawnMine(_nextSpawnSegment);
            _nextSpawnSegment = (_nextSpawnSegment + segmentsBetweenMines) % _totalSegmentCount;
        }

        _nextSpawnSegment = (_nextSpawnSegment + segmentsBetweenGates) % _totalSegmentCount;
        CheckCurvatureForNextSpawn();
    }

    /// <summary>
    /// Picks a random point in a disc of radius 1.2×halfWidth around the segment centre, spanned by
    /// forward and its cross with up. Mines can therefore lie slightly past the border or along the
    /// track.
    /// </summary>
    private void SpawnMine(int segment)
    {
        AiData data = Globals.Track.TrackInfo._aiData[segment];
        Vector3 position = data.center;
        float span = data.halfWidth * 1.2f;
        NeonCoin neonCoin = PickupManager.Instance.NeonCoinsPool.Get().GetComponent<NeonCoin>();
        Vector2 offset = UnityEngine.Random.insideUnitCircle;
        neonCoin.transform.position = position + span * (data.forward * offset.x +
            offset.y * Vector3.Cross(data.forward, data.up));
        neonCoin.spawnFrame = PickupManager.Instance.frame;

        neonCoin.gameObject.SetActive(true);
        _garbageMines.Add(neonCoin.gameObject);
    }

    /// <summary>
    /// Scans the segments from next-curvatureSafetySegmentCount to next. On the first radius below
    /// minRadiusForSpawning it moves next forward by one and retries, up to curvatureCheckSafeCount
    /// attempts. If attempts run out, the last shifted segment is kept.
    /// </summary>
    private void CheckCurvatureForNextSpawn()
    {
        for (int attempts = settings.curvatureCheckSafeCount; attempts > 0; attempts--)
        {
            int segmentIdx = (_nextSpawnSegment - curvatureSafetySegmentCount + _totalSegmentCount) % _totalSegmentCount;
            bool ok = true;
            for (int i = 0; i <= curvatureSafetySegmentCount; i++)
            {
                if (Globals.Track.TrackInfo._aiData[(segmentIdx + i) % _totalSegmentCount].radiusOnRaceLine < minRadiusForSpawning)
                {
                    ok = false;

                    _nextSpawnSegment = (_nextSpawnSegment + 1) % _totalSegmentCount;

                    break;
                }
            }
            if (ok)
                break;
        }
    }
    /// <summary>
    /// Builds one pickup row at _nextSpawnSegment, facing along the track, plus a mine halfway to
    /// the following spawn point.
    /// </summary>
    private void SpawnGate()
    {
        _lastSpawnWasMine = false;
        int gap = settings.segmentsBetweenGates.IntValue();

        AiData data = Globals.Track.TrackInfo._aiData[_nextSpawnSegment];
        PickupRow row = Instantiate<PickupRow>(settings.pickupRow);
        row.transform.rotation = Quaternion.LookRotation(data.forward, data.up);

        SpawnMine((_nextSpawnSegment + gap/2) % _totalSegmentCount);

        _nextSpawnSegment = (_nextSpawnSegment + gap) % _totalSegmentCount;
        CheckCurvatureForNextSpawn();
        row.data.pickupType.Clear();
        _spawnGateCounter++;
        // Every GetWallEveryNGates-th row is an obstacle row; all other rows are a single gate.
        if (_spawnGateCounter % settings.GetWallEveryNGates() != 0)
        {
            row.data.pickupType.Add(Pickup.Gate);
            // Race-line position as a fraction across the track, from left border (0) to right
            // (1). The gate is moved by distanceFromRaceline toward the other side: 0.8 with 0.3
            // gives 0.5, and so does 0.2.
            float positionOfTheRowOnTheTrack = (data.RaceLinePosition - data.LeftBorderPosition).magnitude / (data.halfWidth * 2);

            if (positionOfTheRowOnTheTrack >= 0.5f)
            {
                positionOfTheRowOnTheTrack = positionOfTheRowOnTheTrack - settings.distanceFromRaceline.Value();
            }
            else
            {
                positionOfTheRowOnTheTrack = positionOfTheRowOnTheTrack + settings.distanceFromRaceline.Value();
            }

            row.transform.position = Vector3.Lerp(data.LeftBorderPosition, data.RightBorderPosition, positionOfTheRowOnTheTrack);
        }
        else if (UnityEngine.Random.value < settings.movingGateProbability.Value())
        {
            row.data.pickupType.Add(Pickup.Wall);
            row.transform.position = Vector3.Lerp(data.LeftBorderPosition, data.RightBorderPosition, UnityEngine.Random.value);
            StartCoroutine(Move(row));
        }
        else
        {
            // Three random pickups centred on the track; if all three are walls, the middle one
            // becomes None so a gap remains.
            row.transform.position = Vector3.Lerp(data.LeftBorderPosition, data.RightBorderPosition, .5f);
            bool isAllWalls = true;
            for (int i = 0; i < 3; i++)
            {
                Pickup pickup = settings.GetRandomPickup();
                isAllWalls = isAllWalls && pickup == Pickup.Wall;
                row.data.pickupType.Add(pickup);
            }
            if (isAllWalls)
            {
                row.data.pickupType[1] = Pickup.None;
            }
        }

        row.data.count = row.data.pickupType.Count;
        row.gameObject.SetActive(true);
        _garbageGates.Add(row.gameObject);
    }

    /// <summary>
    /// Moves the single checkpoint marker spacingBetweenCheckpoints further along, wrapping at lap
    /// length, and creates it only once. Clearing _shipIsBeforeCheckpoint means the bike must be
    /// seen before the new checkpoint before it can count. Returns the max-speed time between the
    /// old and new checkpoint segments.
    /// </summary>
    private float SpawnCheckpoint()
    {
        _lastCheckpointTime = TimeManager.Instance.CurrentRaceTime;
        int previousSegment = Globals.Track.TrackInfo.NearestSegmentFromLength(_checkpointLengthFromStartline);
        _checkpointLengthFromStartline = (_checkpointLengthFromStartline + settings.spacingBetweenCheckpoints) % Globals.Track.TrackInfo.Length;
        _shipIsBeforeCheckpoint = false;

        int segment = Globals.Track.TrackInfo.NearestSegmentFromLength(_checkpointLengthFromStartline);

        if (_checkPointGizmo == null)
        {
            _checkPointGizmo = Instantiate(checkpointTemplate);
        }

        _checkPointGizmo.position = Globals.Track.TrackInfo.GetPositionFromLength(_checkpointLengthFromStartline, out Vector3 up, out Vector3 forward, false, 0.5f);
        _checkPointGizmo.LookAt(_checkPointGizmo.position + forward, up);


        return Globals.Track.TrackInfo.TimeAtMaxSpeed(previousSegment, segment);
    }


    /// <summary>
    /// Handles at most one mine and one gate per frame. Destroyed (null) gates are dropped from the
    /// front first. An entry more than 30 units behind the bike, measured along its local z, counts
    /// as passed.
    /// </summary>
    private void DetectPassedPickups()
    {
        while (_garbageGates.Count > 0 && _garbageGates[0] == null)
        {
            _garbageGates.RemoveAt(0);
        }
        if (_garbageMines.Count > 0)
        {
            Transform mine = _garbageMines[0].transform;
            if (!mine.gameObject.activeInHierarchy)
            {
                _garbageMines.RemoveAt(0);
            }
            else if (Globals.MainBike.transform.InverseTransformPoint(mine.position).z < -30)
            {
                _garbageMines.RemoveAt(0);
                _mineCombo.Decrement();
                mine.gameObject.SetActive(false);
            }
        }
        if (_garbageGates.Count > 0)
        {
            Transform top = _garbageGates[0].transform;
            if (!top.gameObject.activeInHierarchy)
            {
                _garbageGates.RemoveAt(0);
            }
            else if (Globals.MainBike.transform.InverseTransformPoint(top.position).z < -30)
            {
                // A missed gate row whose first child was never collected resets the gate combo,
                // costs three improvement levels and is destroyed; other passed rows are only
                // dropped from the list.
                _garbageGates.RemoveAt(0);
                PickupRow row = top.GetComponent<PickupRow>();
                if (null != row && row.data.pickupType.Count > 0 && row.data.pickupType[0] == Pickup.Gate
                    && row.transform.childCount > 0 && !row.transform.GetChild(0).GetComponent<PickupController>().collectedAtLeastOnce)
                {
                    _gateCombo.Reset();
                    BikeImprovement -= 3;
                    Destroy(top.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Two steps: first the bike must be measured before the checkpoint, then reaching it triggers.
    /// With the checkpoint at 500, progress 480 arms it and 502 fires OnCheckPoint.
    /// </summary>
    private void DetectPassedCheckpoint()
    {
        if (_checkPointGizmo != null)
        {
            float delta1 = Globals.Track.TrackInfo.ProgressFromStartLineInMeters(Globals.MainBike.transform.position, hint, out float delta);
            if (_shipIsBeforeCheckpoint)
            {
                if (delta1 >= _checkpointLengthFromStartline)
                {
                    OnCheckPoint();
                }
            }
            else
            {
                _shipIsBeforeCheckpoint = delta1 < _checkpointLengthFromStartline;
            }
        }
    }

    float _timeAtMaxSpeed = 0;

    private void OnCheckPoint()
    {
        // Whole seconds since the last checkpoint minus the max-speed time for that stretch. This
        // must be read before SpawnCheckpoint resets _lastCheckpointTime and _timeAtMaxSpeed.
        float timeSpentInCurve = Mathf.RoundToInt(TimeManager.Instance.CurrentRaceTime - _lastCheckpointTime) - _timeAtMaxSpeed;
        _timeAtMaxSpeed = SpawnCheckpoint();
        // credit time if player was fast enough in the curvy section
        float extraTime = Mathf.Max(5f, _timeAtMaxSpeed + timeSpentInCurve * settings.regainLostTimePercentage.Value() 
            - TimeManager.Instance.CurrentRaceTime / 120) ;
        // Tops up so at least 2 s remain, e.g. 1.5 s left adds 0.5. The cap below then keeps the
        // total at or under settings.countdownTime, even if that leaves less than 5 s.
        if (TimeManager.Instance.CountDownTime < 2f)
        {
            extraTime += 2f - TimeManager.Instance.CountDownTime;
        }
        if (extraTime + TimeManager.Instance.CountDownTime > settings.countdownTime)
        {
            extraTime = settings.countdownTime - TimeManager.Instance.CountDownTime;
        }
        AddTime(extraTime);
        if (onCheckPointFx)
        {
            Instantiate<Meltetor.MineFx>(onCheckPointFx);
        }

        Globals.MainBike.SoundFx(_ctrl.refillEnergy);
        _checkpointCount++;
    }

    #region Pickups

    /// <summary>
    /// Fires its action when the bike's progress lies behind the stored length, as measured by
    /// SignedDistanceOnTrack. The length wraps at lap length.
    /// </summary>
    private class ProgressTrigger
    {
        private float _lengthFromStartLine;
        private System.Action _action;

        public void IncrementLength(float v)
        {
            _lengthFromStartLine = (_lengthFromStartLine + v) % Globals.Track.TrackInfo.Length;
        }

        public float LengthFromStartLine => _lengthFromStartLine;
        public ProgressTrigger(System.Action action)
        {
            _action = action;
            _lengthFromStartLine = 0;
        }

        public bool Process(float progress)
        {
            bool ret = Globals.Track.TrackInfo.SignedDistanceOnTrack(progress, _lengthFromStartLine) < 0;
            if (ret)
            {
                _action();
            }
            return ret;
        }
    }

    /// <summary>
    /// Waits end-of-frame until the row has a child, then animates that first child.
    /// </summary>
    private IEnumerator Move(PickupRow row)
    {
        while (row.transform.childCount == 0)
        {
            yield return Globals.waitForEndOfFrame;
        }
        row.transform.GetChild(0).gameObject.AddComponent<GateAnimationController>();
    }

    private int _totalSegmentCount;

    /// <summary>
    /// A gate crossing raises the gate combo and improvement by one, calls Turbo(false) on the
    /// gears and adds GateExtraTime.
    /// </summary>
    private void OnHitGate()
    {
        if (onGateFx)
        {
            Instantiate<Meltetor.MineFx>(onGateFx);
        }

        if (_greenGateFx)
        {
            _greenGateFx.gameObject.SetActive(true);
        }

        _gateCombo.Increment();
        BikeImprovement += 1;
        Globals.MainBike.Gears.Turbo(false);
        AddTime(settings.GateExtraTime);
    }

    /// <summary>
    /// A wall crossing drops speed, zeroes improvement and resets the gate combo.
    /// </summary>
    private void OnCrossWall()
    {
        if (onWallFx)
        {
            Instantiate<Meltetor.MineFx>(onWallFx);
        }
        if (_redGateFx)
        {
            _redGateFx.gameObject.SetActive(true);
        }


        Globals.MainBike.Gears.DropSpeed(settings.dropSpeedPercentage, settings.slowDownTime);
        BikeImprovement = 0;
        _gateCombo.Reset();
    }

    #endregion

    private void AddTime(float t)
    {
        TimeManager.Instance.IncreaseCountDownTimer(t);
        // Listeners get the time rounded up, so 17.2 s shows as 18.
        OnAdditionalTime?.Invoke(Mathf.CeilToInt(t));
    }

    /// <summary>
    /// Adds one round each refillTimer seconds up to totalAmmo, but not while fire is held. The
    /// timer stays negative meanwhile, so a round is added on the first frame after release.
    /// </summary>
    private void WeaponRefill()
    {
        _refill -= Time.deltaTime;
        if (_refill < 0 && !InputProxy.Instance.PressFire())
        {
            _refill = settings.refillTimer;
            if (_ctrl.ammo < _ctrl.totalAmmo)
            {
                _ctrl.ammo += 1;
            }
        }
    }

    SettingsComboMultiplier _gateCombo;
    SettingsComboMultiplier _mineCombo;

    private void OnShotMine()
    {
        _mineCombo.Increment();
    }


    /// <summary>
    /// Only while the countdown falls below 10 s. One announcement is made per whole-second
    /// boundary from 4 s, per half second below 4, and also per quarter below 2 and eighth below
    /// 0.8, so several can fire in one frame. Example: 3.6 to 3.4 crosses 3.5 (floor 7.2 = 7 vs 6.8
    /// = 6).
    /// </summary>
    private void CountDownWarning()
    {
        float current = TimeManager.Instance.CountDownTime;
        if (current < _previousTime && current < 10)
        {
            if (
                current < 0.8 &&
                (Mathf.FloorToInt(current * 8) != Mathf.FloorToInt(_previousTime * 8))
            )
            {
                Globals.MainBike.Announce(AnnounceEvent.HomingMissileEngaging, true);
            }
            if (
                current < 2 &&
                (Mathf.FloorToInt(current * 4) != Mathf.FloorToInt(_previousTime * 4))
            )
            {
                Globals.MainBike.Announce(AnnounceEvent.HomingMissileEngaging, true);
            }
            if (current < 4)
            {
                if (Mathf.FloorToInt(current * 2) != Mathf.FloorToInt(_previousTime * 2))
                {
                    Globals.MainBike.Announce(AnnounceEvent.HomingMissileEngaging, true);
                }
            }
            else if (Mathf.FloorToInt(current) != Mathf.FloorToInt(_previousTime))
            {
                Globals.MainBike.Announce(AnnounceEvent.HomingMissileEngaging, true);
            }
        }
        // Reset to 0 in OnEnable, so the first frame never counts as falling.
        _previousTime = current;
    }

    /// <summary>
    /// Segment segmentsAhead past the bike's nearest segment, recomputed each Update.
    /// </summary>
    public int ahead;
}
