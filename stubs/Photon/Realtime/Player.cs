// Stand-in for Photon.Realtime.Player (Photon Realtime, by Exit Games), written for this project: a
// player of the in-process room, with its actor number, nick name and custom properties.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        private string m_NickName = "";

        internal Player(int actorNumber)
        {
            ActorNumber = actorNumber;
            CustomProperties = new Hashtable();
        }

        /// <summary>The number of the player in its room; -1 outside a room.</summary>
        public int ActorNumber { get; internal set; }

        public string NickName
        {
            get { return m_NickName; }
            set { m_NickName = value ?? ""; }
        }

        public bool IsMasterClient
        {
            get
            {
                Room room = PhotonNetwork.CurrentRoom;
                return room != null && room.MasterClientId == ActorNumber && room.Contains(this);
            }
        }

        public Hashtable CustomProperties { get; private set; }

        /// <summary>Merges the values into CustomProperties (a null value removes its key); the
        /// callback targets get OnPlayerPropertiesUpdate a frame later when the player is in a room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Hashtable changed = PhotonNetwork.Merge(CustomProperties, propertiesToSet);
            Room room = PhotonNetwork.CurrentRoom;
            if (room != null && room.Contains(this)) PhotonNetwork.PlayerPropertiesChanged(this, changed);
            return true;
        }
    }
}
