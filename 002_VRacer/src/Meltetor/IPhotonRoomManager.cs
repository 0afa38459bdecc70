/*
 * Declares Photon room handling: joining a random, invite-code or previous room and creating one
 * with reserved slots and a privacy flag. Each of these reports through a success callback or an
 * error callback with a short code. It also covers leaving, kicks, invite codes, connection events
 * and the RoomInfo list.
 */
using Photon.Realtime;
using System;
using System.Collections.Generic;

namespace Meltetor
{
    public interface IPhotonRoomManager
    {
        void JoinRandomRoom(Action success, Action<short> error);
        void JoinWithInviteCode(Action success, Action<short> error);

        void CreateRoom(int reserveSlots, bool isPrivate, Action success, Action<short> error);
        void LeaveRoom();
        void KickedFromRoom();
        void JoinAgain(Action success, Action<short> error);
        string GenerateInviteCode();
        void ClearInviteCode();

        void Activate(bool state);

        event Action OnReceivedList;
        event Action OnConnectedToRoom;
        event Action OnDisconnectedFromRoom;

        bool HasLastRoom { get; }
        bool PublicRoomExists { get; }
        string InviteCode { get; set; }
        List<RoomInfo> RoomList { get; }
        bool InLobby { get; }
    }
}
