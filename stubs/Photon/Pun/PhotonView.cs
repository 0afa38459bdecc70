// Stand-in for Photon.Pun.PhotonView (Photon PUN 2, by Exit Games), written for this project: holds
// the view id, and RPC calls the [PunRPC] methods of the object's MonoBehaviours when the target
// includes the local player.
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        [SerializeField] private int viewIdField;

        public int ViewID
        {
            get { return viewIdField; }
            set { viewIdField = value; }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.RPC(this, methodName, target, parameters);
        }
    }
}
