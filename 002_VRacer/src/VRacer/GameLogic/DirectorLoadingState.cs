using Meltetor.StateMachines;
using UnityEngine;

namespace VRacer.GameLogic
{
    /// <summary>
    /// The director's loading (ui state dirloading, which DirectorLoadReplayList pushes once it has
    /// loaded a replay): the replay's race context names its track, which loads as a race's does;
    /// once the view has faded in, the director's panel shows, which plays the replay.
    /// </summary>
    [RequireComponent(typeof(StateActivated))]
    public class DirectorLoadingState : LoadingStateCommon
    {
        public GameObject director;

        void OnEnable()
        {
            director.SetActive(false);
            FadeOut();
        }

        protected override void OnTrackLoaded()
        {
            base.OnTrackLoaded();
            Fades.FadeIn(1f, () => director.SetActive(true));
        }
    }
}
