/*
 * Component with a public StartRace method whose body is empty, so calling it does nothing.
 */
using DG.Tweening;
using Firesplash.UnityAssets.SocketIO;
using TMPro;
using UnityEngine;
using VRacer.Leaderboard;
using VRacer.Server;
using VRacer.UI.View;

namespace VRacer.UI.View {
    public class UIInGameController : MonoBehaviour {
        public void StartRace() {

        }
    }
}
