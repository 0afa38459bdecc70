/*
 * Tracks the local player's multiplayer race state, publishes it to other players as a Photon
 * custom player property, and reads those properties back for every player. That shared data
 * decides whether the race may start, whether every human has finished, and who takes part.
 * Connecting to a room sets InLobby and disconnecting sets Disconnected. Lobby seats are chosen by
 * the client that handles a newcomer and sent to that player by RPC, which stores the seat as its
 * own "lobbyPos" property. Arrive stores the finish time, switches to Arrived, then notifies the
 * game-state controller.
 */
using System.Collections.Generic;
using Meltetor;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class MultiPlayerStateController : JMonoSingleton<MultiPlayerStateController>
{
	public PhotonLauncher photon;
	public bool hasJoined;

	[SerializeField]
	MultiPlayerState _playerState;
	public MultiPlayerState PlayerState {
		get => _playerState;
		set {
			// Assigning the current state again publishes nothing.
			if (value != _playerState) {
				_playerState = value;
				PhotonLauncher.SetCustomMeProp("PlayerState", _playerState.ToString());
			}
		}
	}

	public MultiPlayerState GetPlayerState(PlayerObserver player) {
		var stateVal = PhotonLauncher.GetCustomPlayerProp(player.playerId, "PlayerState");
		// A missing or unparsable value, as for a player who has left, reads as Disconnected; the
		// parse ignores case.
		if (stateVal != null && System.Enum.TryParse(stateVal, true, out MultiPlayerState state)) return state;
		return MultiPlayerState.Disconnected;
	}

	public float GetPlayerTime(PlayerObserver player) {
		var timeVal = PhotonLauncher.GetCustomPlayerProp(player.playerId, "time");
		// Returns -1 when no time is stored; otherwise the value is milliseconds, e.g. "83500"
		// gives 83.5 seconds.
		if (string.IsNullOrEmpty(timeVal) || !int.TryParse(timeVal, out var timeMs)) return -1;
		return timeMs * (1 / 1000f);
	}

	public bool AllPlayersReady {
		get 
		{
			// Players still loading, racing or preparing block the race from starting.
			var result = true;
			// NOTE: We use `photon.VirtualPlayers` here intentionally.
			foreach (var player in photon.VirtualPlayers) {
				// Bots are skipped so they never hold up the start.
				if (player.bot) continue;
				var state = GetPlayerState(player);
				if (state == MultiPlayerState.LoadingAndRacing || state == MultiPlayerState.Preparing) result = false;
			}
			
			return result;
		}
	}

	List<PlayerObserver> _arrivedList = new List<PlayerObserver>();
	public bool AllPlayersArrived {
		get {
			_arrivedList.Clear();
			var result = true;
			foreach (var player in photon.Players) {
				if (player.bot) continue;
				// Any human still in the race whose state is still Racing means not everyone has
				// arrived.
				if (player.state.inRace && GetPlayerState(player) == MultiPlayerState.Racing) {
					result = false;
				}
			}
			return result;
		}
	}

	List<PlayerObserver> _list = new List<PlayerObserver>();
	/// <summary>
	/// The same list instance is returned on every read and refilled each time, so a caller's saved
	/// reference changes on the next read.
	/// </summary>
	public List<PlayerObserver> ParticipatingPlayers {
		get {
			_list.Clear();
			// NOTE: We use `photon.VirtualPlayers` here intentionally.
			foreach (var player in photon.VirtualPlayers) {
				// Bots take part whatever their state.
				if (player.bot) {
					_list.Add(player);
					continue;
				}
				var state = GetPlayerState(player);
				if (player.state.inRace && (state == MultiPlayerState.LoadingAndRacing || state == MultiPlayerState.Preparing || state == MultiPlayerState.Ready)) {
					_list.Add(player);
				}
			}
			return _list;
		}
	}

	/// <summary>
	/// Seats sent by RPC but not yet seen in the player's "lobbyPos" property, so a later
	/// assignment still treats them as taken.
	/// </summary>
	Dictionary<Player, int> _lastAssigned = new Dictionary<Player, int>();

	public void AssignPlayerPositionInLobby(Player newPlayer) {
		int spot = -1;
		// With exactly two players, the newcomer is placed two seats after the local player's own
		// seat, wrapping at MAXPLAYERCOUNT.
		if (PhotonNetwork.PlayerList.Length == 2)
			spot = (int.Parse(PhotonLauncher.GetCustomMeProp("lobbyPos")) + 2) % PhotonRoomManager.MAXPLAYERCOUNT;

		if (spot < 0) {
			// Assign each player the spot farthest away from other everybody else
			// We send them their new position via RPC
			var p = new List<int>();
			foreach (var player in PhotonNetwork.PlayerList) {
				int pos = -1;
				int.TryParse(PhotonLauncher.GetCustomPlayerProp(player.ActorNumber, "lobbyPos"), out pos);
				// A player whose property has not arrived yet falls back to the seat last sent to
				// them.
				if (pos < 0 && _lastAssigned.ContainsKey(player)) pos = _lastAssigned[player];
				if (pos >= 0) {
					// Player has effective position. Forget previous assignment
					_lastAssigned.Remove(player);
					p.Add(pos);
				}
			}
			// Picks the seat whose nearest taken seat, measured both ways round a ring, is
			// farthest; ties keep the lower index. With 8 seats and seats 0 and 2 taken, seat 5 is
			// 3 away from both and wins. Taken seats have distance 0, so if all are taken spot
			// stays -1.
			int m = 0;
			for (int i = 0; i < PhotonRoomManager.MAXPLAYERCOUNT; i++) {
				var d = PhotonRoomManager.MAXPLAYERCOUNT;
				foreach (int j in p) {
					var d0 = Mathf.Abs(j - i);
					var d1 = Mathf.Min(d0, PhotonRoomManager.MAXPLAYERCOUNT - d0);
					d = Mathf.Min(d1, d);
				}
				if (d > m) {
					m = d;
					spot = i;
				}
			}
		}

		if (spot == -1) { Debug.LogError("Couldn't find lobby spot for player");}

		// Recorded before the RPC so an assignment made soon after already counts this seat.
		_lastAssigned[newPlayer] = spot;
		GetComponent<PhotonView>().RPC(nameof(AssignLobbyPosition), RpcTarget.Others, newPlayer.ActorNumber, spot);
	}

	[PunRPC]
	public void AssignLobbyPosition(int actorNumber, int p) {
		// Only the addressed player takes the position
		if (PhotonNetwork.LocalPlayer.ActorNumber == actorNumber) {
			PhotonLauncher.SetCustomMeProp("lobbyPos", p.ToString());
			JLog("Receiving my lobby position: " + p.ToString());
		}
	}

	void Start() {
		var prm = JServices.Get<IPhotonRoomManager>();
		prm.OnConnectedToRoom += () => {
			PlayerState = MultiPlayerState.InLobby;
		};
		prm.OnDisconnectedFromRoom += () => {
			PlayerState = MultiPlayerState.Disconnected;
		};
	}

	public void Arrive() {
		// The finish time is set first, so it is already in place when the Arrived state is
		// published.
		PhotonLauncher.SetCustomMeProp("time", Globals.MainBike.progress.FinalTimeInt.ToString()); 
		// The second to last command on the way out
		PlayerState = MultiPlayerState.Arrived;
		// The last command on the way out (in case of disconnect)
		JMonoSingleton<MultiGameStateController>.Instance.TriggerRPCArrivedCommand(PhotonNetwork.LocalPlayer.ActorNumber, Globals.MainBike.progress.FinalTimeInt);
	}
}
