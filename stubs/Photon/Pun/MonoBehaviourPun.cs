// Stand-in for Photon.Pun.MonoBehaviourPun (Photon PUN 2, by Exit Games), written for this project:
// a MonoBehaviour that finds the PhotonView on its object.
using UnityEngine;

namespace Photon.Pun
{
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView m_PhotonView;

        public PhotonView photonView
        {
            get
            {
                if (m_PhotonView == null) m_PhotonView = GetComponent<PhotonView>();
                return m_PhotonView;
            }
        }
    }
}
