// Stand-in for the callback interfaces of Photon Realtime (IConnectionCallbacks, ILobbyCallbacks,
// IMatchmakingCallbacks, IInRoomCallbacks; Photon Realtime, by Exit Games), written for this project:
// the objects given to PhotonNetwork.AddCallbackTarget get these calls from the frame loop.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
    }
}
