/*
 * Keeps the list of racers and drives their per-frame progress, ranking, AI speed and physics,
 * with ClearRaceOpponents keeping the local player at index 0. Init builds the player, and
 * AddRaceOpponent appends spawned AI, replay or remote bikes after it. StartRaceOpponents copies
 * the list into the ranking and sets _raceStarted, which gates Update and the race part of
 * FixedUpdate. Update refreshes progress and sorts the ranking, and FixedUpdate steps every active
 * bike and runs the physics simulation by hand. Lookups search the replay manager's opponents
 * before the race list.
 */
using System;
using System.Collections.Generic;
using Meltetor;
using UnityEngine;
using VRacer.DataModel;

public class OpponentManager : JMonoSingleton<OpponentManager>
{
	public BikeEngine replayTemplate;

	public string[] opponentNames;

	public string[] opponentSkins;

	private IRaceReplayManager _replayManager;

	[SerializeField]
	private List<Opponent> _raceOpponents = new List<Opponent>();

	private List<Opponent> _ranking = new List<Opponent>();

	private List<BikeEngine> _activeBikes = new List<BikeEngine>();

	private List<VRacer.Bike.CapsuleMover> _collisionCandidates = new List<VRacer.Bike.CapsuleMover>();

	private AISettingsData _ai;

	public bool drawOpponentPath;

	private Opponent _player;

	private int _totalLapCount;

	private int _actualCount;

	[SerializeField]
	private bool _raceStarted;

	[SerializeField]
	private Opponent _leader;

	public int syncChecker;

	private int _index;

	private BikeAnimationController _myGhost;

	/// <summary>
	/// Lazily instantiates a copy of the shared AISettingsData asset, so changes made through this
	/// property do not alter Globals.AISettingsData.
	/// </summary>
	public AISettingsData aiSettings
	{
		get
		{
			if (_ai == null)
			{
				_ai = UnityEngine.Object.Instantiate(Globals.AISettingsData);
			}
			return _ai;
		}
	}

	public event Action OnPostMove;

	/// <summary>
	/// If no player exists yet, this takes the first race entry; on an empty list it runs Init,
	/// which builds the player and places it in the list.
	/// </summary>
	public Opponent Player
	{
		get
		{
			if (_player == null)
			{
				if (_raceOpponents.Count > 0)
				{
					_player = _raceOpponents[0];
				}
				else
				{
					Init();
				}
			}
			return _player;
		}
	}

	public int TotalLapCount
	{
		// Re-initialises every racer's progress with the current track's point count, the new lap
		// count and the track's checkpoints.
		set
		{
			_totalLapCount = value;
			foreach (Opponent raceOpponent in _raceOpponents)
			{
				raceOpponent.bike.progress.Init(Globals.Track.TrackInfo.Count, _totalLapCount, Globals.Track.Checkpoints);
			}
		}
	}

	/// <summary>
	/// Replay opponents are searched before race opponents, so a bike found in both lists resolves
	/// to its replay entry; the result is null if the bike is in neither.
	/// </summary>
	public Opponent GetOpponent(BikeEngine bike)
	{
		foreach (Opponent replayOpponent in _replayManager.ReplayOpponents)
		{
			if (replayOpponent.bike == bike)
			{
				return replayOpponent;
			}
		}
		foreach (Opponent raceOpponent in RaceOpponents)
		{
			if (raceOpponent.bike == bike)
			{
				return raceOpponent;
			}
		}
		return null;
	}

	public Opponent GetReplayOrRaceOpponent(string name)
	{
		foreach (Opponent replayOpponent in _replayManager.ReplayOpponents)
		{
			if (replayOpponent.name == name)
			{
				return replayOpponent;
			}
		}
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			if (raceOpponent.name == name)
			{
				return raceOpponent;
			}
		}
		Debug.LogError("Cant find opponent named: " + name);
		return null;
	}

	public Opponent GetReplayOrRaceOpponentById(int playerID)
	{
		foreach (Opponent replayOpponent in _replayManager.ReplayOpponents)
		{
			if (replayOpponent.playerdID == playerID)
			{
				return replayOpponent;
			}
		}
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			if (raceOpponent.playerdID == playerID)
			{
				return raceOpponent;
			}
		}
		return null;
	}

	/// <summary>
	/// Falls back to the race list whenever the replay manager holds no opponents.
	/// </summary>
	public List<Opponent> ReplayOrRaceOpponents
	{
		get
		{
			if (_replayManager.ReplayOpponents.Count <= 0)
			{
				return RaceOpponents;
			}
			return _replayManager.ReplayOpponents;
		}
	}

	public List<Opponent> RaceOpponents => _raceOpponents;

	public int RaceOpponentActualCount => _actualCount;

	protected override void Awake()
	{
		base.Awake();
		if (JMonoSingleton<GameManager>.Exists)
		{
			JMonoSingleton<GameManager>.Instance.OnInit += Init;
		}
	}

	/// <summary>
	/// Builds the local player with id 1 from the main bike and the profile, then clears the race
	/// list, which re-adds the player as its only entry.
	/// </summary>
	private void Init()
	{
		_replayManager = JServices.Get<IRaceReplayManager>();
		_player = new Opponent();
		_player.playerdID = 1;
		_player.bike = Globals.MainBike;
		_player.data.name = Globals.Profile.name;
		_player.skin = JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSkin();
		_player.type = BikeEngine.BikeType.Player;
		_player.bike.Controller = _player;
		ClearRaceOpponents();
	}

	private void Update()
	{
		if (!_raceStarted)
		{
			return;
		}
		// Remote multiplayer bikes take their progress from the network state, and other visible
		// bikes compute it locally. Hidden bikes in multiplayer are forced to -1 so that the sort
		// puts them last.
		for (int i = 0; i < _raceOpponents.Count; i++)
		{
			if (_raceOpponents[i].bike.Visible)
			{
				if (_raceOpponents[i].bike.currentType == BikeEngine.BikeType.Multi)
				{
					_raceOpponents[i].bike.progress.ForceProgress(_raceOpponents[i].bike.photonObserver.state.fullProgress);
				}
				else
				{
					_raceOpponents[i].bike.progress.Update();
				}
			}
			else if (Globals.GameType == GameType.MultiPlayer)
			{
				_raceOpponents[i].bike.progress.ForceProgress(-1f);
			}
		}
		// Sorts by descending full progress, then numbers only the visible bikes 1, 2, 3 and so
		// on. Hidden multiplayer bikes get 1000 so they rank behind everyone else.
		_ranking.Sort((Opponent x, Opponent y) => y.bike.progress.Full.CompareTo(x.bike.progress.Full));
		int nextRank = 1;
		for (int j = 0; j < _ranking.Count; j++)
		{
			if (_ranking[j].bike.Visible)
			{
				_ranking[j].rankInRace = nextRank++;
			}
			else if (Globals.GameType == GameType.MultiPlayer)
			{
				_ranking[j].rankInRace = 1000;
			}
		}
		// _actualCount counts only the visible racers.
		_actualCount = 0;
		for (int k = 0; k < RaceOpponents.Count; k++)
		{
			if (_raceOpponents[k].bike.Visible)
			{
				_actualCount++;
			}
		}
	}

	private void FixedUpdate()
	{
		if (_raceStarted)
		{
			JMonoSingleton<TimeManager>.Instance.FixedUpdateTimer();
			UpdateAI();
		}
		// When the animation speed is at or below zero nothing moves, and only OnPostMove fires.
		if (!(Timer.animationSpeed > 0f))
		{
			this.OnPostMove?.Invoke();
			return;
		}
		Physics.SyncTransforms();
		_activeBikes.Clear();
		_collisionCandidates.Clear();
		for (int i = 0; i < _raceOpponents.Count; i++)
		{
			BikeEngine bike = _raceOpponents[i].bike;
			if (!(bike == null) && bike.gameObject.activeInHierarchy)
			{
				_activeBikes.Add(bike);
			}
		}
		if (JMonoSingleton<TrackManager>.Instance.IsTrackLoaded)
		{
			foreach (BikeEngine activeBike in _activeBikes)
			{
				activeBike.Process();
				if (activeBike.MainCollider != null)
				{
					// The capsule movers of bikes that have a main collider are gathered so they
					// can be depenetrated together.
					_collisionCandidates.Add((VRacer.Bike.CapsuleMover)activeBike.Mover._mover);
				}
				if (!_raceStarted)
				{
					activeBike.DoPredictOnStartLine();
				}
			}
		}
		// Order matters here: each bike resolves its wall contacts first, then all capsules are
		// pushed apart in one pass, and only then does each bike apply its move.
		if (_raceStarted)
		{
			foreach (BikeEngine activeBike in _activeBikes)
			{
				activeBike.WallCollision();
			}
			VRacer.Bike.CapsuleMover.Depenetrate(_collisionCandidates);
			foreach (BikeEngine activeBike in _activeBikes)
			{
				activeBike.DoMove();
			}
		}
		else
		{
			// syncChecker is reset before the race, so it reads 1 right after this step.
			// LateUpdate decrements it once per frame.
			syncChecker = 0;
		}
		// Physics is stepped here by hand with the fixed timestep, after all bikes have moved.
		Physics.Simulate(Time.fixedDeltaTime);
		syncChecker++;
		// In Time Attack, replay bikes whose animation has ended fade out.
		if (Globals.GameMode == GameMode.TimeAttack)
		{
			for (int j = 0; j < _raceOpponents.Count; j++)
			{
				BikeEngine bike = _raceOpponents[j].bike;
				if (!(bike == null) && bike.gameObject.activeInHierarchy && bike.currentType == BikeEngine.BikeType.Replay && _raceOpponents[j].EndOfAnimation)
				{
					bike.GetComponent<BikeFade>().EndOfRaceFade(null);
				}
			}
		}
		this.OnPostMove?.Invoke();
	}

	private void LateUpdate()
	{
		syncChecker--;
	}

	private void UpdateAI()
	{
		// AI speed is adjusted only in the Combat, Eliminator and FreeForAll modes, or in any
		// multiplayer game.
		if (Globals.GameMode != GameMode.Combat && Globals.GameMode != GameMode.Eliminator && Globals.GameMode != GameMode.FreeForAll && Globals.GameType != GameType.MultiPlayer)
		{
			return;
		}
		// The leader defaults to the player. In multiplayer it is the best-ranked racer that is
		// not AI.
		_leader = Player;
		if (Globals.GameType == GameType.MultiPlayer)
		{
			for (int i = 0; i < _ranking.Count; i++)
			{
				if (_ranking[i].bike.currentType != BikeEngine.BikeType.AI)
				{
					_leader = _ranking[i];
					break;
				}
			}
		}
		AISettingsData.DifficultySettings difficulty = aiSettings.GetDifficulty();
		// Index 0, the player's slot, is skipped.
		for (int j = 1; j < RaceOpponents.Count; j++)
		{
			Opponent opponent = RaceOpponents[j];
			if (opponent.bike == null || opponent.bike.currentType != BikeEngine.BikeType.AI || opponent.bike.AI == null)
			{
				continue;
			}
			// bankBoost grows with the absolute bank amount. t is a fixed penalty by list
			// position: with 5 racers and a disparity of 0.1, the racer at index 3 loses 2*0.1*5/4
			// = 0.25.
			float bankBoost = Mathf.Abs(opponent.bike.BankAmount) * (difficulty.bankSpeedUp + Globals.Track.bankSpeedUp);
			float t = (j - 1) * difficulty.disparity * 5f / (RaceOpponents.Count - 1);
			float distanceToLeader = Track.currentTrack.TrackInfo.EvaluateDistance(opponent, _leader);
			float globalSpeed = difficulty.globalSpeed;
			// rangeAroundPlayer holds four distances, x to w, measured against the leader. Between
			// y and z the factor is globalSpeed, eased in from 1 between 5 and 10 seconds of race
			// time, so 7.5 s gives halfway.
			if (distanceToLeader < difficulty.rangeAroundPlayer.z && distanceToLeader > difficulty.rangeAroundPlayer.y)
			{
				opponent.bike.AI._aiSpeedFactor = globalSpeed;
				opponent.bike.AI._aiSpeedFactor = Mathf.Lerp(1f, opponent.bike.AI._aiSpeedFactor, Mathf.Clamp01((JMonoSingleton<TimeManager>.Instance.CurrentRaceTime - 5f) / 5f));
			}
			else if (distanceToLeader >= difficulty.rangeAroundPlayer.z)
			{
				// At or beyond z the factor rises linearly toward globalSpeed + adaptation.y and
				// reaches it at w.
				opponent.bike.AI._aiSpeedFactor = Mathf.Lerp(globalSpeed, globalSpeed + difficulty.adaptation.y, Mathf.Clamp01((distanceToLeader - difficulty.rangeAroundPlayer.z) / (difficulty.rangeAroundPlayer.w - difficulty.rangeAroundPlayer.z)));
			}
			else
			{
				// Below y the factor ramps from globalSpeed + adaptation.x at x down to
				// globalSpeed at y.
				opponent.bike.AI._aiSpeedFactor = Mathf.Lerp(globalSpeed + difficulty.adaptation.x, globalSpeed, Mathf.Clamp01((distanceToLeader - difficulty.rangeAroundPlayer.x) / (difficulty.rangeAroundPlayer.y - difficulty.rangeAroundPlayer.x)));
			}
			opponent.bike.AI._aiSpeedFactor += bankBoost - t;
		}
	}

	public void ShowGhosts(bool state)
	{
		Debug.Break();
	}

	public int GetPlayerRank()
	{
		if (Globals.raceStarted && _player != null)
		{
			// Before the race, or without a player, rank 1 is reported; the result is never below
			// 1.
			return Mathf.Max(1, _player.rankInRace);
		}
		return 1;
	}

	public int GetOpponentRankRelativeToPlayer(Opponent o)
	{
		if (Globals.raceStarted && _player != null)
		{
			return o.rankInRace - _player.rankInRace;
		}
		return 0;
	}

	public void InitRanking()
	{
		if (Globals.GameType == GameType.MultiPlayer)
		{
			int nextRank = 1;
			foreach (Opponent raceOpponent in _raceOpponents)
			{
				if (raceOpponent.bike.Visible)
				{
					raceOpponent.rankInRace = nextRank++;
				}
			}
		}
	}

	public Opponent GetOpponentInFront(int rank)
	{
		// The racer in front of rank r sits at ranking index r-2, so rank 1 has no one in front.
		if (rank <= 1 || _ranking.Count < rank - 1)
		{
			return null;
		}
		return _ranking[rank - 2];
	}

	public Opponent GetOpponentBehind(int rank)
	{
		// Returns ranking index rank, which is the racer one place behind: rank 3 gives index 3,
		// the fourth place.
		if (rank == _raceOpponents.Count || rank >= _ranking.Count)
		{
			return null;
		}
		return _ranking[rank];
	}

	public Opponent GetNearest(Vector3 position, float radius)
	{
		float bestSqrDistance = radius * radius;
		List<Opponent> opponents = ((_replayManager.ReplayOpponents.Count > 0) ? _replayManager.ReplayOpponents : _raceOpponents);
		Opponent nearest = null;
		for (int i = 0; i < opponents.Count; i++)
		{
			if (!(opponents[i].bike == null))
			{
				// Distance is measured in each bike's local space with y and z halved, so the
				// search reaches twice as far along those axes. With radius 2, a point 3 units
				// along local z scores 2.25 and is accepted, while a point 3 units along x scores
				// 9 and is rejected.
				float sqrMagnitude = Vector3.Scale(new Vector3(1f, 0.5f, 0.5f), opponents[i].bike.transform.InverseTransformPoint(position)).sqrMagnitude;
				if (sqrMagnitude < bestSqrDistance)
				{
					bestSqrDistance = sqrMagnitude;
					nearest = opponents[i];
				}
			}
		}
		return nearest;
	}

	public void MultiplayerStopRace()
	{
		foreach (Opponent raceOpponent in RaceOpponents)
		{
			raceOpponent.bike.CurrentMode = SpeedMode.EngineOff;
		}
		_raceStarted = false;
	}

	public void ClearRaceOpponents(bool clearMyGhost = true)
	{
		if (clearMyGhost)
		{
			_myGhost = null;
		}
		_raceStarted = false;
		// The loop starts at 1 so the player's entry at index 0 is not disposed.
		for (int i = 1; i < _raceOpponents.Count; i++)
		{
			_raceOpponents[i].Dispose();
		}
		_raceOpponents.Clear();
		_ranking.Clear();
		if (_player != null)
		{
			_raceOpponents.Add(_player);
		}
	}

	public Opponent AddRaceOpponent(string user, BikeSkin skin, BikeAnimationController data, Vector3 position, Quaternion rotation, BikeEngine.BikeType type)
	{
		string opponentName = user;
		if (Globals.OpponentsAreAI)
		{
			// AI names cycle by the number of non-player racers, so the first opponent added after
			// the player gets opponentNames[0].
			opponentName = opponentNames[Mathf.Max(0, _raceOpponents.Count - 1) % opponentNames.Length];
		}
		Opponent opponent = new Opponent(opponentName, useLocalMark: false, data, position, rotation);
		opponent.type = type;
		if (skin != null)
		{
			opponent.skin = skin;
		}
		else
		{
			opponent.skin = new BikeSkin();
			opponent.skin.Randomize(Globals.OpponentsAreAI ? opponentSkins[Mathf.Max(0, _raceOpponents.Count - 1) % opponentSkins.Length] : null);
		}
		_raceOpponents.Add(opponent);
		if (opponent != _player)
		{
			// Ids follow list position, so the first opponent after the player (id 1) gets id 2.
			opponent.playerdID = _raceOpponents.Count;
			opponent.Spawn(replayTemplate);
			opponent.bike.currentType = opponent.type;
			opponent.bike.Controller = opponent;
			switch (opponent.type)
			{
			// Replay and AI bikes both take their input from the recorder's replay; AI bikes also
			// enable their gears.
			case BikeEngine.BikeType.Replay:
				opponent.bike.ExternalController = JMonoSingleton<BikeRecorder>.Instance.Replay;
				break;
			case BikeEngine.BikeType.AI:
				opponent.bike.Gears.enabled = true;
				opponent.bike.ExternalController = JMonoSingleton<BikeRecorder>.Instance.Replay;
				break;
			}
		}
		return opponent;
	}

	public void PrepareAiSettings()
	{
	}

	public void StartRaceOpponents()
	{
		if (_raceStarted)
		{
			return;
		}
		// The ranking starts in list order, and Update re-sorts it each frame.
		_ranking.Clear();
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			_ranking.Add(raceOpponent);
		}
		_raceStarted = true;
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			if (raceOpponent.bike.Visible)
			{
				if (Globals.GameType == GameType.MultiPlayer)
				{
					raceOpponent.bike.progress.Init(Globals.Track.TrackInfo.Count, Globals.GameContext.lapCount, new List<float>());
				}
				else
				{
					raceOpponent.bike.progress.Reset();
				}
				raceOpponent.bike.CurrentMode = SpeedMode.Running;
			}
		}
	}

	public void RecordRace(bool playerOnly = false)
	{
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			raceOpponent.bike.ExternalRecorder = JMonoSingleton<BikeRecorder>.Instance.Recorder;
			raceOpponent.RecordAnim = new BikeAnimationController(raceOpponent.skin);
			raceOpponent.RecordAnim.User = raceOpponent.name;
			// With playerOnly set, only the first entry, the player's slot, records.
			if (playerOnly)
			{
				break;
			}
		}
	}

	public void StopRecording(float time)
	{
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			if (raceOpponent.RecordAnim != null && raceOpponent.bike.ExternalRecorder != null)
			{
				raceOpponent.RecordAnim.raceTime = time;
				raceOpponent.bike.ExternalRecorder = null;
			}
		}
	}

	public void CancelRecording()
	{
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			raceOpponent.RecordAnim = null;
			raceOpponent.bike.ExternalRecorder = null;
		}
	}

	public void OptimizeCurrentAnimation(Action<byte[]> callback)
	{
		if (_player.RecordAnim != null)
		{
			_player.RecordAnim.Encode(delegate(byte[] x)
			{
				callback(x);
			});
		}
	}

	public BikeAnimationController AnimationJustRecorded => _player.RecordAnim;

	public void StoreMyGhostForCheckpoints(BikeAnimationController myGhost)
	{
		_myGhost = myGhost;
	}

	public void InitMyGhost()
	{
		if (_myGhost != null)
		{
			float timeFromProgress = _myGhost.GetTimeFromProgress(100f, Globals.Track.TrackInfo.Count - 1);
			JLog("My ghost ready for checkpoints " + timeFromProgress);
		}
	}

	private void OnDrawGizmos()
	{
		if (!drawOpponentPath)
		{
			return;
		}
		foreach (Opponent raceOpponent in _raceOpponents)
		{
			raceOpponent.DrawDebug(simulation: false, showReplayPosition: true);
		}
		if (_player != null)
		{
			_player.DrawDebug(simulation: true, showReplayPosition: false);
		}
	}
}
