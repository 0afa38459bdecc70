// Stand-in for Photon.Pun.RpcTarget (Photon PUN 2, by Exit Games), written for this project: who an
// RPC is sent to.
namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others
    }
}
