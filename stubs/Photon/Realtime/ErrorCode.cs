// Stand-in for Photon.Realtime.ErrorCode (Photon Realtime, by Exit Games), written for this
// project: the operation return code the game names.
namespace Photon.Realtime
{
    public class ErrorCode
    {
        public const short JoinFailedFoundExcludedUserId = 32747;
    }
}
