// Stand-in for Photon.Pun.PhotonNetwork (Photon PUN 2, by Exit Games), written for this project: a
// plain in-process server for one machine, no cloud and no network. Requests change the client state
// at once and their callbacks reach the callback targets from the frame loop a frame later, as a
// server's answer would; a room holds the local player alone, who is its master client. Everything
// is dropped when the host resets the engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>The view ids each player may hand out: actor 3 owns 3000 to 3999.</summary>
        public const int MAX_VIEW_IDS = 1000;

        private const short GameDoesNotExist = 32758;

        private enum State
        {
            Disconnected,
            ConnectingToMaster,
            ConnectedToMaster,
            JoiningLobby,
            JoinedLobby,
            Joining,
            Joined,
            Leaving,
            Disconnecting
        }

        private static State s_State;
        private static State s_StateBeforeJoin;
        private static Player s_LocalPlayer;
        private static Room s_Room;
        private static readonly List<object> s_Targets = new List<object>();
        private static readonly List<KeyValuePair<int, Action>> s_Pending = new List<KeyValuePair<int, Action>>();

        static PhotonNetwork()
        {
            Engine.OnUpdate += Tick;
            Engine.OnReset += Reset;
            Reset();
        }

        private static void Reset()
        {
            s_State = State.Disconnected;
            s_StateBeforeJoin = State.Disconnected;
            s_Room = null;
            s_LocalPlayer = new Player(-1);
            s_Targets.Clear();
            s_Pending.Clear();
        }

        // ---- state ----

        public static bool IsConnected
        {
            get { return s_State != State.Disconnected && s_State != State.ConnectingToMaster; }
        }

        public static bool IsConnectedAndReady
        {
            get { return s_State == State.ConnectedToMaster || s_State == State.JoinedLobby || s_State == State.Joined; }
        }

        public static bool InRoom { get { return s_State == State.Joined && s_Room != null; } }

        public static Room CurrentRoom { get { return s_Room; } }

        public static Player LocalPlayer { get { return s_LocalPlayer; } }

        public static string NickName
        {
            get { return s_LocalPlayer.NickName; }
            set { s_LocalPlayer.NickName = value; }
        }

        /// <summary>The players of the room by actor number; empty outside a room.</summary>
        public static Player[] PlayerList
        {
            get { return s_Room != null ? s_Room.PlayersByActor() : new Player[0]; }
        }

        public static Player MasterClient
        {
            get
            {
                if (s_Room == null) return null;
                foreach (Player p in s_Room.PlayersByActor())
                {
                    if (p.ActorNumber == s_Room.MasterClientId) return p;
                }
                return null;
            }
        }

        public static bool IsMasterClient
        {
            get { return s_Room != null && s_Room.MasterClientId == s_LocalPlayer.ActorNumber; }
        }

        /// <summary>Rooms on the server: this process's room, if any.</summary>
        public static int CountOfRooms { get { return s_Room != null ? 1 : 0; } }

        /// <summary>Players on the server: the local one while connected.</summary>
        public static int CountOfPlayers { get { return IsConnected ? 1 : 0; } }

        /// <summary>Server time in milliseconds: the engine's unscaled game time.</summary>
        public static int ServerTimestamp
        {
            get { return (int)(long)(UnityEngine.Time.realtimeSinceStartupAsDouble * 1000.0); }
        }

        /// <summary>Server time in seconds, with the millisecond steps of ServerTimestamp.</summary>
        public static double Time
        {
            get { return (uint)ServerTimestamp / 1000.0; }
        }

        // ---- connection ----

        public static bool ConnectUsingSettings()
        {
            if (s_State != State.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + s_State);
                return false;
            }
            // Connecting here always succeeds a frame later and reads no settings, whereas PUN's
            // connection can end in OnDisconnected instead, for instance when the server can't be
            // reached.
            s_State = State.ConnectingToMaster;
            Later(() =>
            {
                if (s_State != State.ConnectingToMaster) return;
                s_State = State.ConnectedToMaster;
                Dispatch<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Leaves the room (OnLeftRoom) and ends the connection (OnDisconnected) a frame later.</summary>
        public static void Disconnect()
        {
            if (s_State == State.Disconnected || s_State == State.Disconnecting) return;
            s_State = State.Disconnecting;
            Later(() =>
            {
                bool wasInRoom = s_Room != null;
                LeaveRoomNow();
                s_State = State.Disconnected;
                if (wasInRoom) Dispatch<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Dispatch<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // ---- lobby ----

        public static bool JoinLobby()
        {
            if (s_State == State.JoiningLobby || s_State == State.JoinedLobby) return false;
            if (s_State != State.ConnectedToMaster)
            {
                Debug.LogWarning("JoinLobby not called: the client is not connected to the master server. State: " + s_State);
                return false;
            }
            s_State = State.JoiningLobby;
            Later(() =>
            {
                if (s_State != State.JoiningLobby) return;
                s_State = State.JoinedLobby;
                Dispatch<ILobbyCallbacks>(t => t.OnJoinedLobby());
                // no other machine, so no room is ever listed
                Dispatch<ILobbyCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo>()));
            });
            return true;
        }

        public static bool LeaveLobby()
        {
            if (s_State != State.JoiningLobby && s_State != State.JoinedLobby) return false;
            s_State = State.ConnectedToMaster;
            Later(() => Dispatch<ILobbyCallbacks>(t => t.OnLeftLobby()));
            return true;
        }

        // ---- rooms ----

        /// <summary>Makes a room holding the local player: OnCreatedRoom then OnJoinedRoom a frame later.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (!CanMatchmake("CreateRoom")) return false;
            StartJoin();
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            Later(() => EnterNewRoom(name, roomOptions));
            return true;
        }

        /// <summary>No other machine holds a room, so joining fails with OnJoinRoomFailed a frame later.</summary>
        public static bool JoinRoom(string roomName)
        {
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            if (!CanMatchmake("JoinRoom")) return false;
            StartJoin();
            Later(() =>
            {
                if (s_State != State.Joining) return;
                s_State = s_StateBeforeJoin;
                Dispatch<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(GameDoesNotExist, "Game does not exist"));
            });
            return true;
        }

        /// <summary>OnLeftRoom a frame later, then OnConnectedToMaster once back on the master server.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (s_Room == null || s_State != State.Joined)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one.");
                return false;
            }
            // becomeInactive is ignored: the player is always removed from the room, whereas PUN
            // keeps an inactive player who may rejoin while the room's PlayerTtl allows.
            s_State = State.Leaving;
            Later(() =>
            {
                if (s_State != State.Leaving) return;
                LeaveRoomNow();
                s_State = State.ConnectingToMaster;
                Dispatch<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Later(() =>
                {
                    if (s_State != State.ConnectingToMaster) return;
                    s_State = State.ConnectedToMaster;
                    Dispatch<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        private static bool CanMatchmake(string operation)
        {
            if (s_State == State.ConnectedToMaster || s_State == State.JoinedLobby || s_State == State.JoiningLobby) return true;
            Debug.LogWarning(operation + " failed. Client is not on the master server or not ready for matchmaking. State: " + s_State);
            return false;
        }

        private static void StartJoin()
        {
            s_StateBeforeJoin = s_State == State.JoinedLobby ? State.JoinedLobby : State.ConnectedToMaster;
            s_State = State.Joining;
        }

        private static void EnterNewRoom(string name, RoomOptions options)
        {
            if (s_State != State.Joining) return;
            Room room = new Room(name, options);
            s_LocalPlayer.ActorNumber = room.NextActorNumber++;
            room.Add(s_LocalPlayer);
            room.MasterClientId = s_LocalPlayer.ActorNumber;
            s_Room = room;
            s_State = State.Joined;
            Dispatch<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Dispatch<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        private static void LeaveRoomNow()
        {
            if (s_Room != null) s_Room.Remove(s_LocalPlayer);
            s_Room = null;
            s_LocalPlayer.ActorNumber = -1;
        }

        // ---- properties ----

        /// <summary>Sets the values into target (null removes the key) and gives the set values.</summary>
        internal static Hashtable Merge(Hashtable target, Hashtable values)
        {
            Hashtable changed = new Hashtable();
            // values may be target itself, as when a room's own properties are changed and set back
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(values))
            {
                if (pair.Key == null) continue;
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            return changed;
        }

        internal static void PlayerPropertiesChanged(Player player, Hashtable changed)
        {
            Room room = s_Room;
            Later(() =>
            {
                if (s_Room == room && room.Contains(player)) Dispatch<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(player, changed));
            });
        }

        internal static void RoomPropertiesChanged(Room room, Hashtable changed)
        {
            Later(() =>
            {
                if (s_Room == room) Dispatch<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
            });
        }

        // ---- callbacks ----

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !s_Targets.Contains(target)) s_Targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target)
        {
            s_Targets.Remove(target);
        }

        private static void Later(Action action)
        {
            s_Pending.Add(new KeyValuePair<int, Action>(UnityEngine.Time.frameCount, action));
        }

        /// <summary>Runs, from the frame loop, what was asked for in an earlier frame.</summary>
        private static void Tick()
        {
            if (s_Pending.Count == 0) return;
            int frame = UnityEngine.Time.frameCount;
            List<Action> due = new List<Action>();
            for (int i = 0; i < s_Pending.Count; i++)
            {
                if (s_Pending[i].Key < frame)
                {
                    due.Add(s_Pending[i].Value);
                    s_Pending.RemoveAt(i);
                    i--;
                }
            }
            foreach (Action action in due) action();
        }

        private static void Dispatch<T>(Action<T> call) where T : class
        {
            foreach (object target in s_Targets.ToArray())
            {
                T t = target as T;
                if (t == null || !s_Targets.Contains(target)) continue;
                UnityEngine.Object o = target as UnityEngine.Object;
                if (!ReferenceEquals(o, null) && o == null) continue;
                try
                {
                    call(t);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, o);
                }
            }
        }

        // ---- RPCs ----

        /// <summary>A call reaches the local player's [PunRPC] methods at once when the target
        /// includes it (All).</summary>
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (!InRoom) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            object[] args = parameters ?? new object[0];
            // Only RpcTarget.All runs anything in this stub. PUN also runs the local player's
            // method for AllBuffered, AllViaServer, AllBufferedViaServer and MasterClient, and the
            // local player is always the master here, but those targets do nothing in this stub.
            if (target == RpcTarget.All) ExecuteRpc(view, methodName, args);
        }

        private static void ExecuteRpc(PhotonView view, string methodName, object[] args)
        {
            PhotonMessageInfo info = new PhotonMessageInfo(s_LocalPlayer, ServerTimestamp);
            bool found = false;
            foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                object[] callArgs;
                MethodInfo method = FindRpc(behaviour.GetType(), methodName, args, info, out callArgs);
                if (method == null) continue;
                found = true;
                try
                {
                    method.Invoke(behaviour, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, behaviour);
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + args.Length + " argument(s).");
            }
        }

        private static MethodInfo FindRpc(Type type, string methodName, object[] args, PhotonMessageInfo info, out object[] callArgs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                    if (Matches(m.GetParameters(), args, info, out callArgs)) return m;
                }
            }
            callArgs = null;
            return null;
        }

        private static bool Matches(ParameterInfo[] ps, object[] args, PhotonMessageInfo info, out object[] callArgs)
        {
            callArgs = null;
            int count = ps.Length;
            bool withInfo = count > 0 && ps[count - 1].ParameterType == typeof(PhotonMessageInfo);
            if (withInfo) count--;
            if (args.Length > count) return false;
            object[] result = new object[ps.Length];
            for (int i = 0; i < count; i++)
            {
                Type p = ps[i].ParameterType;
                if (i < args.Length)
                {
                    object a = args[i];
                    if (a == null ? p.IsValueType : !p.IsInstanceOfType(a)) return false;
                    result[i] = a;
                }
                else if (ps[i].HasDefaultValue)
                {
                    result[i] = ps[i].DefaultValue;
                }
                else
                {
                    return false;
                }
            }
            if (withInfo) result[ps.Length - 1] = info;
            callArgs = result;
            return true;
        }
    }
}
