// Stand-in for Photon.Realtime.Room (Photon Realtime, by Exit Games), written for this project: the
// room the local player is in, held in this process (its players, master client and properties).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Room : RoomInfo
    {
        private readonly SortedDictionary<int, Player> m_Players = new SortedDictionary<int, Player>();

        internal Room(string roomName, RoomOptions options) : base(roomName, options != null && options.CustomRoomProperties != null ? options.CustomRoomProperties.Copy() : new Hashtable())
        {
            if (options != null)
            {
                MaxPlayers = options.MaxPlayers;
                IsVisible = options.IsVisible;
            }
            else
            {
                IsVisible = true;
            }
            IsOpen = true;
        }

        internal int MasterClientId { get; set; }

        internal int NextActorNumber { get; set; } = 1;

        public override int PlayerCount { get { return m_Players.Count; } }

        /// <summary>0 means no limit.</summary>
        public int MaxPlayers { get; private set; }

        /// <summary>A closed room takes no new player.</summary>
        public bool IsOpen { get; set; }

        /// <summary>A hidden room is not listed in the lobby.</summary>
        public bool IsVisible { get; set; }

        internal Player[] PlayersByActor() { return m_Players.Values.ToArray(); }

        internal bool Contains(Player player) { return player != null && m_Players.ContainsKey(player.ActorNumber) && m_Players[player.ActorNumber] == player; }

        internal void Add(Player player) { m_Players[player.ActorNumber] = player; }

        internal void Remove(Player player) { m_Players.Remove(player.ActorNumber); }

        /// <summary>Merges the values into CustomProperties (a null value removes its key); the
        /// callback targets get OnRoomPropertiesUpdate a frame later.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Hashtable changed = PhotonNetwork.Merge(CustomProperties, propertiesToSet);
            if (PhotonNetwork.CurrentRoom == this) PhotonNetwork.RoomPropertiesChanged(this, changed);
            return true;
        }

        public override string ToString()
        {
            return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers + " players.";
        }
    }
}
