// Stand-in for Photon.Pun.PunRPC (Photon PUN 2, by Exit Games), written for this project: marks the
// methods PhotonView.RPC may call by name.
using System;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }
}
