/*
 * Drives the replay director console: it shows a timeline of director keyframes held by the pickup
 * manager, adds or removes a keyframe for the currently toggled spectator preview and target
 * player, and saves the replay. Start subscribes RefreshEventMarkers and ProcessKeyframe to the
 * pickup manager's events, and OnDestroy removes them. The manager therefore drives marker
 * rebuilding and preview switching, while Update only recolours the markers each frame. Marker
 * images are cloned from a hidden template and kept in a list whose order matches the keyframe
 * list by index. In multiplayer games the timeline object is hidden at start.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Meltetor;
using Meltetor.UI.Interface;

namespace VRacer.UI.View
{
    public class DirectorConsoleController : MonoBehaviour
    {
        
        public GameObject timeline;

        /// <summary>
        /// Resolved in Start; its Length scales marker positions, and it performs the save.
        /// </summary>
        IRaceReplayManager _replayManager;

        public GameObject saveReplayButton;

        [Header("EventMarkers")]
        public Image eventMarkerTemplate;

        /// <summary>
        /// After each RefreshEventMarkers call this holds exactly one clone per entry of
        /// PickupManager.viewEvents, and marker i belongs to keyframe i.
        /// </summary>
        private List<Image> _eventMarkers = new List<Image>();

        public Color eventColor;
        public Color eventSelected;

        /// <summary>
        /// Filled lazily by the SpectatorManager property.
        /// </summary>
        private CineMachineSpectatorManager _spectatorManager;

        void Start()
        {
            _replayManager = JServices.Get<IRaceReplayManager>();
            _replayManager.SetAspect(0);
            JMonoSingleton<PickupManager>.Instance.OnDirectorKeyFrameChanged += RefreshEventMarkers;
            JMonoSingleton<PickupManager>.Instance.OnDirectorKeyframe += ProcessKeyframe;

            // The template is only a clone source, so it stays hidden; each clone is activated
            // when it is created.
            eventMarkerTemplate.gameObject.SetActive(false);

            // Multiplayer only hides the timeline; the event subscriptions made above stay in
            // place.
            if (Globals.GameType == GameType.MultiPlayer)
            {
                timeline.SetActive(false);
                return;
            }

        }


        void OnDestroy()
        {
            // Unsubscribes only while a PickupManager exists, so Instance is not reached when
            // there is none.
            if(JMonoSingleton<PickupManager>.Exists)
            {
                JMonoSingleton<PickupManager>.Instance.OnDirectorKeyFrameChanged -= RefreshEventMarkers;
                JMonoSingleton<PickupManager>.Instance.OnDirectorKeyframe -= ProcessKeyframe;
            }
        }


        void Update()
        {
            HighLightSelectedEventMarker();
        }


        /// <summary>
        /// Grows or shrinks the clone list to the keyframe count, then places every marker along
        /// the parent's width in proportion to its keyframe's time.
        /// </summary>
        void RefreshEventMarkers()
        {
            List<DirectorKeyframe> list = JMonoSingleton<PickupManager>.Instance.viewEvents;
            
             while (_eventMarkers.Count < list.Count)
            {
                Image instance = Instantiate(eventMarkerTemplate, eventMarkerTemplate.transform.parent);
                _eventMarkers.Add(instance);
                instance.gameObject.SetActive(true);
            }

             // Surplus markers are taken from the front; every remaining marker is repositioned
             // below, so which clones go does not matter.
             while (_eventMarkers.Count > list.Count)
            {
                Image instance = _eventMarkers[0];
                _eventMarkers.RemoveAt(0);
                Destroy(instance.gameObject);
            }

               
            // The width of the template's parent RectTransform stands for the whole replay length
            // on the timeline.
            float width = eventMarkerTemplate.transform.parent.GetComponent<RectTransform>().rect.size.x;

            for (int i = 0; i < list.Count; i++)
            {                
                // The frame is divided by frames per second and then by the replay Length to give
                // the marker's fraction along the timeline; multiplying by width turns that into a
                // local x offset.
                float posr = list[i].frame / ForwardTimerManualUpdate.fixedFramePerSecond / _replayManager.Length;
                _eventMarkers[i].transform.localPosition = new Vector3(posr * width, 0);
            }
        }

        /// <summary>
        /// Runs every frame. If the selected index lies outside the marker range, every marker
        /// keeps the normal colour.
        /// </summary>
        void HighLightSelectedEventMarker()
        {
            List<DirectorKeyframe> list = JMonoSingleton<PickupManager>.Instance.viewEvents;

            int index = JMonoSingleton<PickupManager>.Instance.SelectedDirectoKeyFrameIndex();

            for (int i = 0; i < _eventMarkers.Count; i++)
            {
                _eventMarkers[i].color = (i == index) ? eventSelected : eventColor;
            }
        }





        /// <summary>
        /// Searches the scene on first use and caches the result; while nothing is found, each
        /// access searches again.
        /// </summary>
        CineMachineSpectatorManager SpectatorManager
        {
            get
            {
                if (_spectatorManager == null)
                {
                    _spectatorManager = FindObjectOfType<CineMachineSpectatorManager>();
                }
                return _spectatorManager;
            }
        }

        public void ShowDirectoKeyFrameHelp()
        {
            PopupContext ctx = new PopupContext("replay help title", "replay help", PopupContext.Mode.Ok, true, null, null, null);
            JMonoSingleton<LobbyManager>.Instance.DisplayPopup(ctx);
        }

        /// <summary>
        /// The last preview whose toggle is on wins; with none on, player 0 is used.
        /// </summary>
        public void AddDirectorKeyframe()
        {
            // the current player on the timeline
            int playerIndex = 0;
           
            for (int i = 0; i < SpectatorManager.Previews.Count; i++)
            {
                if (SpectatorManager.Previews[i].toggle.isOn)
                {
                    playerIndex = i;
                }
            }

            var replayOverlayPlayerList = GetComponentInChildren<ReplayOverlayPlayerList>();
            // The target index comes from the child player list when there is one, else 0.
            JMonoSingleton<PickupManager>.Instance.AddDirectorKeyframe(playerIndex, replayOverlayPlayerList != null ? replayOverlayPlayerList.TargetPlayerIndex : 0);
        }

        public void RemoveDirectorKeyframe()
        {
            // Removes whichever keyframe the pickup manager currently reports as selected.
            JMonoSingleton<PickupManager>.Instance.RemoveDirectorKeyFrame(JMonoSingleton<PickupManager>.Instance.SelectedDirectoKeyFrameIndex());
        }


        /// <summary>
        /// Handler for the pickup manager's keyframe event and the reverse of AddDirectorKeyframe:
        /// it turns on the pIndex preview's toggle and makes tIndex the overlay's target player.
        /// </summary>
        void ProcessKeyframe(int pIndex, int tIndex)
        {
            SpectatorManager.Previews[pIndex].toggle.isOn = true;
            var replayOverlayPlayerList = GetComponentInChildren<ReplayOverlayPlayerList>();
            if (replayOverlayPlayerList != null)
            {
                replayOverlayPlayerList.TargetPlayerIndex = tIndex;
            }
        }

        public void SaveReplay()
        {
            // The save result picks the first popup's message. Its callback opens a second
            // Ok/Cancel popup, whose callback pushes the ui state machine to backtomenu and, after
            // one second via Globals.Wait, to director.
            _replayManager.SaveReplay(success =>
            {
                JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext(
                    "save",
                    success ? "replay saved" : "replay error",
                    PopupContext.Mode.Ok,
                    true,
                    null,
                    () =>
                    {
                        JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext(
                            "save",
                            "access replay",
                            PopupContext.Mode.OkCancel,
                            true,
                            null,
                            () =>
                            {
                                JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").PushState("backtomenu");
                                JMonoSingleton<Globals>.Instance.Wait(1f, () => {
                                    JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").PushState("director");
                                });
                            },
                            null));
                    },
                    null));
            });
            }
    }
}
