// Stand-in for Unity.Services.Authentication.PlayerInfo (Unity Gaming Services), written for this
// project: the signed-in player's id.
namespace Unity.Services.Authentication
{
    public class PlayerInfo
    {
        public string Id { get; internal set; }

        internal PlayerInfo(string id)
        {
            Id = id;
        }
    }
}
