// Stand-in for Photon.Pun.IPunObservable (Photon PUN 2, by Exit Games), written for this project: a
// component whose state a PhotonView would write to and read from a stream; nothing here streams.
namespace Photon.Pun
{
    public interface IPunObservable
    {
    }
}
