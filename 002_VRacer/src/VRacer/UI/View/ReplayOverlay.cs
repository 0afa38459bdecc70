/*
 * Sets up the replay overlay and keeps its frame in place. Start finds the replay display and
 * manager, waits three frame ends, starts race opponents on multiplayer clients that are not
 * master, then shows the minimap, player list and, in VR, the screen canvas. LateUpdate reparents
 * the frame whenever the manager's FullScreen flag changes, and OnDestroy removes the frame when
 * it was moved out of this object.
 */
using System.Collections;
using Meltetor.VR;
using UnityEngine;

namespace VRacer.UI.View
{
    public class ReplayOverlay : MonoBehaviour
    {
        public Canvas mainScreenOverlayCanvas;
        public ReplayOverlayMiniMap minimap;
        public ReplayOverlayPlayerList playerList;

        /// <summary>
        /// Starts true, so a manager that begins in windowed mode moves the frame on the first
        /// LateUpdate.
        /// </summary>
        private bool _fullscreen = true;

        public RectTransform frame;
        private DisplayReplay _replayVR;
        private CineMachineReplayManagerBase _replayManager;

        private IEnumerator Start()
        {
            _replayVR = FindObjectOfType<DisplayReplay>();
            _replayManager = FindObjectOfType<CineMachineReplayManagerBase>();
            yield return Globals.waitForEndOfFrame;
            yield return Globals.waitForEndOfFrame;
            yield return Globals.waitForEndOfFrame;

            if (Globals.GameType == GameType.MultiPlayer && !Globals.photon.IsMaster)
            {
                JMonoSingleton<OpponentManager>.Instance.StartRaceOpponents();
            }

            minimap.gameObject.SetActive(true);
            playerList.gameObject.SetActive(true);

            if (VRInput.isVR)
            {
                mainScreenOverlayCanvas.gameObject.SetActive(true);
            }
        }

        private void LateUpdate()
        {
            if (_fullscreen != _replayManager.FullScreen)
            {
                _fullscreen = _replayManager.FullScreen;
                if (_fullscreen)
                {
                    frame.transform.SetParent(transform);
                }
                else
                {
                    frame.transform.SetParent(_replayVR.transform.parent);
                }

                // Reset after each reparent so the frame fills its new parent with zero offsets.
                frame.transform.localPosition = Vector3.zero;
                frame.transform.localScale = Vector3.one;
                frame.offsetMax = Vector2.zero;

                frame.offsetMin = Vector2.zero;
            }
        }

        void OnDestroy()
        {
            if (!_fullscreen)
            {
                Destroy(frame.gameObject);
            }
        }
    }
}
