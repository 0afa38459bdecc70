using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.GameLogic
{
    /// <summary>
    /// The director's loading (ui state dirloading, which DirectorLoadReplayList pushes once it has
    /// loaded a replay): the replay's race context names its track, which loads as a race's does;
    /// then the view fades in and the director's panel shows, which plays the replay.
    /// </summary>
    [RequireComponent(typeof(StateActivated))]
    public class DirectorLoadingState : LoadingStateCommon
    {
        public GameObject director;

        private bool _loaded;

        void OnEnable()
        {
            _loaded = false;
            director.SetActive(false);
            FadeOut();
        }

        protected override void OnTrackLoaded()
        {
            base.OnTrackLoaded();
            Fades.FadeIn();
            _loaded = true;
        }

        /// <summary>
        /// The panel turns on in an update, so that its parts start before the end of the frame,
        /// when the film they show is made.
        /// </summary>
        void Update()
        {
            if (_loaded && !director.activeSelf)
            {
                director.SetActive(true);
            }
        }
    }
}
