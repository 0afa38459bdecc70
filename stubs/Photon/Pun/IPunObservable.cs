// Stand-in for Photon.Pun.IPunObservable (Photon PUN 2, by Exit Games), written for this project: a
// component whose state a PhotonView writes to and reads from a stream.
namespace Photon.Pun
{
    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }
}
