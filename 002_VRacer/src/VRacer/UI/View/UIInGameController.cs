using DG.Tweening;
using Firesplash.UnityAssets.SocketIO;
using TMPro;
using UnityEngine;
using BriderioTools;
using VRacer.Control;
using VRacer.Leaderboard;
using VRacer.Photon;
using VRacer.Server;
using VRacer.Service;
using VRacer.UI.Controller;
using VRacer.UI.View;

namespace VRacer.UI.View {
    public class UIInGameController : MonoBehaviour {
        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public void StartRace() {

        }
    }
}
