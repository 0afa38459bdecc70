// Stand-in for Photon.Realtime.DisconnectCause (Photon Realtime, by Exit Games), written for this
// project: why the connection ended, as OnDisconnected reports it.
namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        DisconnectByClientLogic
    }
}
