/*
 * Deactivates its GameObject on each enable in arcade mode, when offline by hideIfState, or when
 * Photon is required but not ready.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class OnlineOnlyController : MonoBehaviour
    {
        public ServerManager.OnlineState hideIfState;
        public bool disableWhenPhotonOff;

        public void OnEnable()
        {
            if (JMonoSingleton<ArcadeManager>.Instance.IsArcade)
            {
                gameObject.SetActive(false);
            }

            // Depends on the enum order: every state up to and including hideIfState hides the
            // object.
            if( JMonoSingleton<ServerManager>.Instance.ConnectionState <= hideIfState )
            {
                gameObject.SetActive( false );
            }

            if (disableWhenPhotonOff && Photon.Pun.PhotonNetwork.IsConnectedAndReady == false)
                gameObject.SetActive(false);
        }
    }
}
