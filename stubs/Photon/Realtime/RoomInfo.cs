// Stand-in for Photon.Realtime.RoomInfo (Photon Realtime, by Exit Games), written for this project:
// a room as the lobby lists it (name, player count, lobby properties).
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        internal RoomInfo(string roomName, Hashtable roomProperties)
        {
            Name = roomName;
            CustomProperties = roomProperties ?? new Hashtable();
        }

        /// <summary>True in a room list update for a room that is gone from the lobby.</summary>
        public bool RemovedFromList { get; internal set; }

        public Hashtable CustomProperties { get; private set; }

        public string Name { get; private set; }

        public virtual int PlayerCount { get { return 0; } }
    }
}
