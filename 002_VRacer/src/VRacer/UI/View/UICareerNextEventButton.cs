/*
 * Hides the button unless a career challenge was just unlocked. Each frame it records whether the
 * current challenge links anywhere other than itself. On click, the "ui" state machine goes to
 * event selection if it does and back to the menu if not.
 */
using Meltetor.StateMachines;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using VRacer.DataModel;

namespace VRacer.UI.View
{
    public class UICareerNextEventButton : MonoBehaviour
    {
        /// <summary>
        /// Recomputed every LateUpdate, so OnClick reads the value from the most recent frame.
        /// </summary>
        bool    _nextEvent;

        // Update is called once per frame
        void LateUpdate()
        {
            if( Globals.GameType != GameType.Career || !UICareerTrackSelector.challengeJustGotUnlocked )
            {
                gameObject.SetActive( false );
                return;
            }

            _nextEvent          = true;
            // current challenge
            var challenge       = JMonoSingleton<UICoreController>.Instance.CurrentCareerChallenge;
            // is the is nextEvent undefined?
            if (challenge.linksTo == null)
            {
                _nextEvent = false;
                return;
            }
            // to test cyclic events.
            foreach (var el in challenge.linksTo)
                if (el != challenge.uid)
                    return;

            // Reached when linksTo is empty or every link is the challenge's own uid, e.g. linksTo
            // = [uid].
            _nextEvent          = false;
        }

        public void     OnClick()
        {
            var sm              = JMonoSingleton<StateManager>.Instance.GetStateMachine( "ui" );
            if (_nextEvent)
                sm.PushState("selectevent");
            else
                sm.PushState("backtomenu");
        }
    }
}
