// Stand-in for Photon.Realtime.RoomOptions (Photon Realtime, by Exit Games), written for this
// project: plain, holds the settings a room is created with.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomOptions
    {
        public bool IsVisible { get; set; } = true;

        /// <summary>0 means no limit.</summary>
        public int MaxPlayers;

        public Hashtable CustomRoomProperties;

        public string[] CustomRoomPropertiesForLobby = new string[0];
    }
}
