// Stand-in for Unity.Services.Authentication.PlayerInfo (Unity Gaming Services), written for this
// project: the signed-in player's id and creation time.
using System;

namespace Unity.Services.Authentication
{
    public class PlayerInfo
    {
        public string Id { get; internal set; }
        public DateTime? CreatedAt { get; internal set; }
        public string Username { get; internal set; }

        internal PlayerInfo(string id, DateTime? createdAt)
        {
            Id = id;
            CreatedAt = createdAt;
        }
    }
}
